/*
 * Scales a panel with iTween.ScaleTo, either growing it from 0.4 to full size or shrinking it from
 * full size to 0.6. wrapTweenParams reads the effect for the current operation, sets the starting
 * scale and returns the tween settings. Open runs the delegate before the tween, and close runs it
 * after. When a close ends the scale goes back to 1, and each completion clears the handler and
 * calls PanelEffectUtil.next.
 */
using UnityEngine;
using System.Collections;

public class PanelEffectScaleHandler : IPanelEffectHandler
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
    public  void open()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }
        displayExcutor(option);

        Hashtable hash = wrapTweenParams();
        hash.Add("oncomplete", new iTween.iTweenCallBack(onOpenComplete));
        iTween.ScaleTo(option.gameObject, hash);
    }

    public void close()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }

        Hashtable hash = wrapTweenParams();
        hash.Add("oncomplete", new iTween.iTweenCallBack(onCloseComplete));
        iTween.ScaleTo(option.gameObject, hash);

    }

    private Hashtable wrapTweenParams() {
        GameObject gameobject = option.gameObject;
        PanelEffectType type;
        if (effectOperation == PanelEffectOperation.open) {
            type = option.openEffect;
        } else {
            type = option.closeEffect;
        }
        Hashtable hash = null;
        // current is the scale the panel is set to before the tween begins; for any type other
        // than the two below it stays 1.
        float current = 1;
        float time = 0.3f;
        if (type == PanelEffectType.scaleUp) {
            current = 0.4f;
            // easeOutBack overshoots past 1 before settling, while easeInBack in the other branch
            // first moves slightly above 1 before shrinking to 0.6.
            hash = iTween.Hash("scale", Vector3.one, "time", time, "easetype", iTween.EaseType.easeOutBack);
        } else if (type == PanelEffectType.scaleDown) {
            current = 1;
            hash = iTween.Hash("scale", Vector3.one * 0.6f, "time", time, "easetype", iTween.EaseType.easeInBack);
        }
        // Only x and y are compared, but the assignment sets all three axes, so z is reset to
        // current as well.
        if (gameobject.transform.localScale.x != current ||
            gameobject.transform.localScale.y != current) {
            gameobject.transform.localScale = Vector3.one * current;
        }
        return hash;
    }

    private void onOpenComplete(GameObject gameobject, object param)
    {
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }

    private void onCloseComplete(GameObject gameobject, object param = null)
    {
        if (displayExcutor != null) {
            displayExcutor(option);
        }
        if (gameobject != null) {
            // The close tween ends at 0.6, so the scale is restored to 1 after the delegate has
            // run.
            if (gameobject.transform.localScale.x != 1 ||
                gameobject.transform.localScale.y != 1) {
                gameobject.transform.localScale = Vector3.one;
            }
        }
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }
}
