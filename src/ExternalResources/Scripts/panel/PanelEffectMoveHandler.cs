/*
 * Moves a panel in local space between its resting position and a point just outside its parent's
 * rect, using iTween.MoveTo. wrapTweenParams picks the side from openEffect or closeEffect, places
 * the panel at the tween's start and returns where it should end. On open the panel comes from
 * outside to option.initPosition; on close it goes from where it is to outside. Open runs the
 * delegate before the move, and close runs it after and then puts the panel back at initPosition.
 * Each completion clears the handler and calls PanelEffectUtil.next.
 */
using UnityEngine;
using System.Collections;

public class PanelEffectMoveHandler : IPanelEffectHandler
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
        displayExcutor(option);
        Hashtable hash = wrapTweenParams();
        hash.Add("oncomplete", new iTween.iTweenCallBack(onOpenComplete));
        iTween.MoveTo(option.gameObject, hash);
    }

    public void close()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }

        Hashtable hash = wrapTweenParams();
        hash.Add("oncomplete", new iTween.iTweenCallBack(onCloseComplete));
        iTween.MoveTo(option.gameObject, hash);
    }

    private Hashtable wrapTweenParams() {
        GameObject gameobject = option.gameObject;
        float time = 0.3f;
        Vector3 start;
        Vector3 target;
        // The panel and its parent are read as RectTransforms, and their sizes fix how far away
        // the outside point lies.
        Rect origin = ((gameobject.transform as RectTransform).rect);
        Rect bounds = ((gameobject.transform.parent as RectTransform).rect);
        iTween.EaseType easeType;
        PanelEffectType type; 
        float delta = 0;
        if (effectOperation == PanelEffectOperation.open) {
            type = option.openEffect;
            easeType = iTween.EaseType.easeInOutCubic;
            target = option.initPosition;
        } else {
            type = option.closeEffect;
            easeType = iTween.EaseType.easeInCubic;
            target = gameobject.transform.localPosition;
        }
        // target.y cancels out, so the outside point depends only on sizes: y = -(bounds.height +
        // origin.height) / 2. With a 1080-high parent and a 600-high panel that is -840, and with
        // centred pivots the panel's top edge then sits at -540, the parent's bottom edge. movetop
        // gives +840, and the horizontal cases use widths the same way; delta is 0 and changes
        // nothing.
        if (type == PanelEffectType.movebottom) {
            start = new Vector3(target.x, target.y - (origin.height 
                + (bounds.height - origin.height) / 2 + target.y) + delta, 0); 
        } else if (type == PanelEffectType.movetop) {
            start = new Vector3(target.x, target.y + (origin.height 
                + (bounds.height - origin.height) / 2 - target.y) - delta, 0); 
        } else if (type == PanelEffectType.moveright) {
            start = new Vector3(target.x + (origin.width 
                + (bounds.width - origin.width) / 2 - target.x) - delta, target.y, 0);
        } else {
            start = new Vector3(target.x - (origin.width 
                + (bounds.width - origin.width) / 2 + target.x) + delta, target.y, 0);
        }
        // For close the outside point becomes the destination and the current position the start,
        // so the panel moves out.
        if (effectOperation == PanelEffectOperation.close) {
            Vector3 temp = start;
            start = target;
            target = temp;
        }
        // The panel snaps to the start only when x or y differs; z is not compared.
        if (gameobject.transform.localPosition.x != start.x ||
            gameobject.transform.localPosition.y != start.y) {
            gameobject.transform.localPosition = start;
        }
        return iTween.Hash("position", target, "islocal", true, "time", time, "easetype", easeType);
    }

    private void onOpenComplete(GameObject gameobject, object param)
    {
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }

    private void onCloseComplete(GameObject gameobject, object param = null)
    {
        if (displayExcutor!=null)
        {
            displayExcutor(option);
        }
        if (gameobject != null) {
            // Resetting to initPosition after a close leaves the panel at its resting position
            // rather than outside the parent.
            gameobject.transform.localPosition = option.initPosition;
        }
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }
}
