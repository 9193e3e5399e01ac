/*
 * Fades a panel in or out by tweening one float with iTween and writing it as the alpha of every
 * CanvasRenderer under the panel. PanelEffectUtil sets displayExcutor, effectOperation and option,
 * then calls open or close, and both first stop any tween running on the panel. Open runs the
 * delegate before the tween starts, while close runs it only after the tween ends. Each completion
 * callback clears option and the delegate, then calls PanelEffectUtil.next so the next queued
 * effect can start.
 */
using UnityEngine;
using System.Collections;

public class PanelEffectFadeHandler : IPanelEffectHandler
{
    public PanelDisplayExcutor displayExcutor
    {
        get;
        set;
    }
    public PanelEffectOperation effectOperation
    {
        get;
        set;
    }
    public ResourceLoadOption option
    {
        get;
        set;
    }
    public void open()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }
        // The delegate runs before wrapTweenParams, so for a fade-in the setAlpha(0) there happens
        // after the delegate has run.
        displayExcutor(option);
        Hashtable hash = wrapTweenParams();
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onOpenComplete));
        iTween.ValueTo(option.gameObject, hash);
    }

    public void close()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }

        Hashtable hash = wrapTweenParams();
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onCloseComplete));
        iTween.ValueTo(option.gameObject, hash);
    }

    private Hashtable wrapTweenParams() {
        // The effect is read from openEffect or closeEffect according to effectOperation: a
        // fade-in tweens 0 to 1 and a fade-out 1 to 0, each over 0.2 seconds.
        PanelEffectType type = effectOperation == PanelEffectOperation.open ? option.openEffect : option.closeEffect;
        Hashtable hash = null;
        float time = 0.2f;
        if (type == PanelEffectType.alphaFadeIn) {
            hash = iTween.Hash("from", 0f, "to", 1f, "time", time, "easetype", iTween.EaseType.easeOutCubic);
            setAlpha(0);
        } else if (type == PanelEffectType.alphaFadeOut) {
            hash = iTween.Hash("from", 1f, "to", 0f, "time", time, "easetype", iTween.EaseType.easeOutCubic);
        }
        return hash;
    }

    private void setAlpha(float value, bool includeInactive = true)
    {
    
        if (option == null || option.gameObject == null) {
            return;
        }
        CanvasRenderer[] objs = option.gameObject.GetComponentsInChildren<CanvasRenderer>(includeInactive);
        foreach (CanvasRenderer renderer in objs) {
            renderer.SetAlpha(value);
        }
    }

    private void onUpdate(GameObject gameobject, object param)
    {
        // iTween passes the current tweened value, so param is a float between the from and to
        // values of the hash.
        setAlpha((float)param);
    }

    private void onOpenComplete(GameObject gameobject, object param)
    {
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }

    private void onCloseComplete(GameObject gameobject,object param=null)
    {
        if (displayExcutor!=null)
        {
            displayExcutor(option);
        }
        // Alpha goes back to 1 after the delegate runs, so the renderers are not left at the
        // faded-out value of 0.
        setAlpha(1);
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }
}
