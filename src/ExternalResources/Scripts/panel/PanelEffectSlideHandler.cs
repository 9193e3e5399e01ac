/*
 * Slides an incoming panel into place while pushing an outgoing panel out, and on close slides a
 * panel off its parent's rect; every tween lasts duration, 0.8 seconds. On open, the names in
 * option.closePrefabsWhenAdded are hidden from the delegate while it runs. The first named panel
 * that LayerManager finds is moved out, and the new panel moves from outside to
 * option.initPosition. The named panels are removed through LayerManager only when the open tween
 * completes. Close moves the panel from where it is to outside, runs the delegate, then puts the
 * panel back at initPosition; each completion clears the handler and calls PanelEffectUtil.next.
 */
using UnityEngine;
using System.Collections;

public class PanelEffectSlideHandler : IPanelEffectHandler
{
    private float duration = 0.8f;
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
        // The list is set to null for the delegate call and restored right after, so the delegate
        // sees no panels to close; they are removed in onOpenComplete instead.
        string[] prefabNames = option.closePrefabsWhenAdded;
        if (prefabNames != null) {
            option.closePrefabsWhenAdded = null;
        }
        displayExcutor(option);
        if (prefabNames != null) {
            option.closePrefabsWhenAdded = prefabNames;
            // Only the first name is animated; every listed panel is still removed in
            // onOpenComplete.
            if (prefabNames.Length > 0) {
                GameObject target = LayerManager.getInstance().getChildByPrefab(prefabNames[0]);
                if (target != null) {
                    iTween.Stop(target);
                    iTween.MoveTo(target, wrapRelateObjectTweenParams(target));
                }

            }else {
                // A non-null but empty array means there is no outgoing panel; the message says a
                // slide open must name a panel to close.
                Debug.Log("使用slide打开效果必须指定关闭的界面");
            }
        }
        Hashtable hash = wrapTweenParams(option.gameObject);
        hash.Add("oncomplete", new iTween.iTweenCallBack(onOpenComplete));
        iTween.MoveTo(option.gameObject, hash);
    }

    public void close()
    {
        if (option.gameObject != null)
        {
            iTween.Stop(option.gameObject);
        }

        Hashtable hash = wrapCloseTweenParams(option.gameObject);
        hash.Add("oncomplete", new iTween.iTweenCallBack(onCloseComplete));
        iTween.MoveTo(option.gameObject, hash);
    }

    private Hashtable wrapTweenParams(GameObject gameobject) {
        float time = duration;
        Vector3 start;
        Vector3 end;
        Rect origin = ((gameobject.transform as RectTransform).rect);
        Rect bounds = ((gameobject.transform.parent as RectTransform).rect);
        iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType type = option.openEffect;
        float delta = 0;
        end = option.initPosition;
        // The start is (bounds + panel size) / 2 from the parent's centre on the named side, and
        // end.y cancels out: a 600-high panel in a 1080-high parent starts at y = -840 for
        // slidebottom and +840 for slidetop.
        if (type == PanelEffectType.slidebottom) {
            start = new Vector3(end.x, end.y - (origin.height 
                + (bounds.height - origin.height) / 2 + end.y) + delta, 0); 
        } else if (type == PanelEffectType.slidetop) {
            start = new Vector3(end.x, end.y + (origin.height 
                + (bounds.height - origin.height) / 2 - end.y) - delta, 0); 
        } else if (type == PanelEffectType.slideright) {
            start = new Vector3(end.x + (origin.width 
                + (bounds.width - origin.width) / 2 - end.x) - delta, end.y, 0);
        } else {
            start = new Vector3(end.x - (origin.width 
                + (bounds.width - origin.width) / 2 + end.x) + delta, end.y, 0);
        }
        if (gameobject.transform.localPosition.x != start.x ||
            gameobject.transform.localPosition.y != start.y) {
            gameobject.transform.localPosition = start;
        }
        return iTween.Hash("position", end, "islocal", true, "time", time, "easetype", easeType);
    }

    /// <summary>
    /// Works out where the outgoing panel goes, using its own rect sizes. The side comes from the
    /// incoming panel's openEffect but is mirrored: slidetop sends it down, slidebottom up,
    /// slideleft right, and anything else left, so both panels travel in the same direction. For
    /// example, with slidetop the new panel comes down from +840 while the old one goes down to
    /// -840.
    /// </summary>
    private Hashtable wrapRelateObjectTweenParams(GameObject gameobject) {
        float time = duration;
        Vector3 start,end;
        Rect origin = ((gameobject.transform as RectTransform).rect);
        Rect bounds = ((gameobject.transform.parent as RectTransform).rect);
        iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType type = option.openEffect;
        float delta = 0;
        // end holds the current position and start the outside point; the returned tween goes to
        // start, the reverse of how wrapTweenParams names them.
        end = gameobject.transform.localPosition;
        if (type == PanelEffectType.slidetop) {
            start = new Vector3(end.x, end.y - (origin.height 
                + (bounds.height - origin.height) / 2 + end.y) + delta, 0); 
        } else if (type == PanelEffectType.slidebottom) {
            start = new Vector3(end.x, end.y + (origin.height 
                + (bounds.height - origin.height) / 2 - end.y) - delta, 0); 
        } else if (type == PanelEffectType.slideleft) {
            start = new Vector3(end.x + (origin.width 
                + (bounds.width - origin.width) / 2 - end.x) - delta, end.y, 0);
        } else {
            start = new Vector3(end.x - (origin.width 
                + (bounds.width - origin.width) / 2 + end.x) + delta, end.y, 0);
        }
        if (gameobject.transform.localPosition.x != start.x ||
            gameobject.transform.localPosition.y != start.y) {
            gameobject.transform.localPosition = end;
        }
        return iTween.Hash("position", start, "islocal", true, "time", time, "easetype", easeType);
    }

    /// <summary>
    /// Finds the outside point on the closeEffect side from the panel's current position and tweens
    /// there; as in wrapRelateObjectTweenParams, start names the destination.
    /// </summary>
    private Hashtable wrapCloseTweenParams(GameObject gameobject) {
        float time = duration;
        Vector3 start;
        Vector3 target;
        Rect origin = ((gameobject.transform as RectTransform).rect);
        Rect bounds = ((gameobject.transform.parent as RectTransform).rect);
        iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType type = option.closeEffect;
        float delta = 0;
        target = gameobject.transform.localPosition;
        if (type == PanelEffectType.slidebottom) {
            start = new Vector3(target.x, target.y - (origin.height 
                + (bounds.height - origin.height) / 2 + target.y) + delta, 0); 
        } else if (type == PanelEffectType.slidetop) {
            start = new Vector3(target.x, target.y + (origin.height 
                + (bounds.height - origin.height) / 2 - target.y) - delta, 0); 
        } else if (type == PanelEffectType.slideright) {
            start = new Vector3(target.x + (origin.width 
                + (bounds.width - origin.width) / 2 - target.x) - delta, target.y, 0);
        } else {
            start = new Vector3(target.x - (origin.width 
                + (bounds.width - origin.width) / 2 + target.x) + delta, target.y, 0);
        }
        // The assignment writes back the current position, so the panel stays where it is until
        // the tween moves it.
        if (gameobject.transform.localPosition.x != start.x ||
            gameobject.transform.localPosition.y != start.y) {
            gameobject.transform.localPosition = target;
        }
        return iTween.Hash("position", start, "islocal", true, "time", time, "easetype", easeType);
    }

    private void onOpenComplete(GameObject gameobject, object param)
    {
        // Every panel named in the restored list is removed here, including the first one that was
        // slid out; the true argument is passed straight to LayerManager.
        if (option.closePrefabsWhenAdded != null) {
            LayerManager.getInstance().removeChildrenWithPrefabs(option.closePrefabsWhenAdded, true);
        }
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
            // After the delegate runs, the closed panel is left at its resting position rather
            // than outside the parent.
            gameobject.transform.localPosition = option.initPosition;
        }
        option = null;
        displayExcutor = null;
        PanelEffectUtil.getInstance().next();
    }
}
