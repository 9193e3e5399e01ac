/*
 * A ContentSizeFitter that passes each RectTransform dimension change to the onResize delegate and
 * drops all subscribers when destroyed.
 */
using UnityEngine;

public delegate void OnResize(Transform transform);

public class ContentSizeFitterWithEvent : UnityEngine.UI.ContentSizeFitter {
    public OnResize onResize;

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        if (onResize!=null) onResize(transform);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (onResize!=null) onResize = null;
    }
}
