/*
 * Plays a fade transition around showing or hiding a panel using a BlurBackground prefab on the
 * tip layer: its alpha goes from 0 to 1, the display callback runs at full opacity, then it fades
 * out and is destroyed. Open also grows the first panel in option.closePrefabsWhenAdded toward 1.5
 * and snaps it back, while the shown panel shrinks from 1.2 to 1 during the fade-out. Each step is
 * chained through iTween callbacks, so option and displayExcutor must stay set until
 * onEffectComplete clears them and asks PanelEffectUtil for the next effect.
 */
using System;
using UnityEngine;
using System.Collections;

public class PanelEffectBlurScaleHandler : IPanelEffectHandler
{
    /// <summary>
    /// Seconds for each fade; the scale tweens take 0.05 s less, so 0.15 s with this default.
    /// </summary>
    private float duration = 0.2f;
    /// <summary>
    /// True only when scaleUp found a panel, which makes onBlurFadeInComplete also shrink the shown
    /// panel.
    /// </summary>
    private bool hasScaleAnimation;
    private RectTransform blurTransform;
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
        blurFadeIn();
        // Open always attempts the scale animation; scaleUp itself skips it when no panel is
        // found.
        scaleUp();
    }

    public void close()
    {
        blurFadeIn();
    }

    private void blurFadeIn()
    {
        if (blurTransform == null)
        {
            createBlackBackground();
        }
        else
        {
            // A background left by an unfinished effect is reused, with its running fade stopped
            // and restarted from alpha 0.
            iTween.Stop(blurTransform.gameObject);
        }
        Hashtable hash = wrapBlurTweenParams(0, 1);
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onBlurFadeInComplete));
        iTween.ValueTo(blurTransform.gameObject, hash);
    }


    private void scaleUp() {

        // Only the first listed prefab is looked up in LayerManager; a null or empty list or a
        // missing child leaves hasScaleAnimation false.
        string[] prefabNames = option.closePrefabsWhenAdded;
        if (prefabNames != null && prefabNames.Length > 0) {
            GameObject target = LayerManager.getInstance().getChildByPrefab(prefabNames[0]);
            if (target != null) {
                iTween.Stop(target);
                Hashtable hash = wrapScaleUpTweenParams(target);
                hash.Add("oncomplete", new iTween.iTweenCallBack(onScaleUpComplete));
                iTween.ScaleTo(target, hash);
                hasScaleAnimation = true;
            }

        }

        
    }

    /// <summary>
    /// Returns the outgoing panel to scale 1 once it has reached 1.5.
    /// </summary>
    private void onScaleUpComplete(GameObject gameobject, object param) {
        if (gameobject.transform.localScale.x != 1 ||
            gameobject.transform.localScale.y != 1) {
            gameobject.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Resets the panel to 1 before tweening to 1.5, so the growth always starts from normal size.
    /// </summary>
    private Hashtable wrapScaleUpTweenParams(GameObject gameobject) {
        float target = 1;
        float time = duration - 0.05f;
        Hashtable hash = iTween.Hash("scale", Vector3.one * 1.5f, "time", time, "easetype", 
            iTween.EaseType.easeInOutCubic);
        if (gameobject.transform.localScale.x != target ||
            gameobject.transform.localScale.y != target) {
            gameobject.transform.localScale = Vector3.one * target;
        }
        return hash;
    }

    /// <summary>
    /// Starts the shown panel at 1.2 and tweens it to 1 over 0.15 s with the default duration.
    /// </summary>
    private Hashtable wrapScaleDownTweenParams() {
        GameObject gameobject = option.gameObject;
        float current = 1.2f;
        float time = duration - 0.05f;
        Hashtable hash = iTween.Hash("scale", Vector3.one , "time", time, "easetype", iTween.EaseType.easeInOutCubic);
        if (gameobject.transform.localScale.x != current ||
            gameobject.transform.localScale.y != current) {
            gameobject.transform.localScale = Vector3.one * current;
        }
        return hash;
    }

    private Hashtable wrapBlurTweenParams(float from, float to) {
        float time = duration;
        return iTween.Hash("from", from, "to", to, "time", time, "easetype",
            iTween.EaseType.easeOutCubic);
    }

    private void setAlpha(float value)
    {

        if (blurTransform == null)
        {
            return;
        }
        // Fades by setting the alpha of the CanvasRenderer on the background's root object.
        blurTransform.GetComponent<CanvasRenderer>().SetAlpha(value);
    }

    private void onBlurFadeInComplete(GameObject gameobject, object param)
    {
        // Runs at full opacity, so the panel change happens behind the background before it fades
        // out.
        displayExcutor(option);
        Hashtable hash = wrapBlurTweenParams(1, 0);
        hash.Add("onupdate", new iTween.iTweenCallBack(onUpdate));
        hash.Add("oncomplete", new iTween.iTweenCallBack(onEffectComplete));
        iTween.ValueTo(blurTransform.gameObject, hash);

        if (hasScaleAnimation)
        {
            iTween.ScaleTo(option.gameObject, wrapScaleDownTweenParams());
        }


    }

    private void onUpdate(GameObject gameobject, object param)
    {
        setAlpha((float)param);
    }

    private void onEffectComplete(GameObject gameobject,object param)
    {
        // The object is kept in a local because blurTransform is cleared before Destroy, leaving
        // the handler reset for the next effect.
        GameObject destoryObj = blurTransform.gameObject;
        option = null;
        hasScaleAnimation = false;
        blurTransform = null;
        displayExcutor = null;
        UnityEngine.Object.Destroy(destoryObj);
        PanelEffectUtil.getInstance().next();
    }

    private void createBlackBackground()
    {
        // The prefab is hidden from the Hierarchy window, made fully transparent and then added to
        // the LAYER_TIP layer through LayerManager.
        GameObject newBlurBg = GameObject.Instantiate(Resources.Load<GameObject>("BlurBackground"), Vector3.zero, Quaternion.identity);
        newBlurBg.hideFlags = HideFlags.HideInHierarchy;
        blurTransform = newBlurBg.transform as RectTransform;
        setAlpha(0);
        LayerManager.getInstance().addChild(blurTransform, LayerType.LAYER_TIP);
    }
}
