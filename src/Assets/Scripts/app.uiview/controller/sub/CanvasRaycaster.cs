/*
 * Lets a component hit-test UI graphics at a screen point through its own GraphicRaycaster. Awake
 * chooses the Canvas and raycaster, then reuses one PointerEventData and one result list for every
 * query. The three Raycast overloads differ only in what they return. With
 * IgnoreImageTransparentPixels set, hits on Image pixels whose alpha is zero are skipped. Start
 * and OnDestroy call CanvasRaycastSystem.Refresh so it can pick up the change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using common;

/// <summary>
///	当隶属于一个Canvas，且该系统会用自身的raycaster去检测，不会受UGUI屏蔽
///	需要配合ModelMessageCarer使用!!!!
/// </summary>
public class CanvasRaycaster : ModelMessageCarer {
    public Canvas canvas { get; private set; }
    protected GraphicRaycaster graphicRaycaster;
    protected PointerEventData raycastEventData;
    /// <summary>
    /// Refilled by every Raycast call, so its contents only hold until the next query.
    /// </summary>
    public List<RaycastResult> raycastResults;
    static RaycastResult EmptyRaycastResult = new RaycastResult();
    /// <summary>
    /// Read only in Awake, so it must be set before the component awakes.
    /// </summary>
    public bool IndependentGraphicsRaycast = false;
    public bool IgnoreImageTransparentPixels = false;

    protected override void Awake() {
        base.Awake();
        raycastEventData = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();
        if (IndependentGraphicsRaycast) {
            canvas = this.gameObject.AddComponent<Canvas>();
            graphicRaycaster = this.gameObject.AddComponent<GraphicRaycaster>();
        } else {
            canvas = this.GetComponent<Canvas>();
            graphicRaycaster = this.GetComponent<GraphicRaycaster>();
        }
        // Walks up the parents until one has a GraphicRaycaster. canvas is overwritten at each
        // step, so it ends up from the object where the search stopped, which may be null.
        if (graphicRaycaster == null) {
            Transform parent = transform.parent;
            while (graphicRaycaster == null) {
                if (parent == null) break;
                canvas = parent.GetComponent<Canvas>();
                graphicRaycaster = parent.GetComponent<GraphicRaycaster>();
                parent = parent.parent;
            }
        }
    }

    protected virtual void Start() {
        CanvasRaycastSystem.Refresh();
    }

    protected void OnDestroy() {
        CanvasRaycastSystem.Refresh();
        canvas = null;
        graphicRaycaster = null;
        raycastEventData = null;
        raycastResults = null;
    }

    public bool Raycast(Vector3 position) {
        raycastResults.Clear();
        raycastEventData.position = position;
        // The raycaster fills the list in its own hit order; the filters below keep that order.
        graphicRaycaster.Raycast(raycastEventData, raycastResults);
        if (IgnoreImageTransparentPixels) {
            RaycastResult result;
            return filterImageTransparentPixel(position, raycastResults, out result);
        } else {
            return raycastResults.Count > 0;
        }
    }

    public bool Raycast(Vector3 position, out GameObject result) {
        raycastResults.Clear();
        raycastEventData.position = position;
        graphicRaycaster.Raycast(raycastEventData, raycastResults);
        if (raycastResults.Count > 0) {
            RaycastResult raycastResult;
            if (IgnoreImageTransparentPixels) {
                bool hit = filterImageTransparentPixel(position, raycastResults, out raycastResult);
                // When nothing passes the filter, the empty result makes this a null GameObject.
                result = raycastResult.gameObject;
                return hit;
            }
            result = raycastResults[0].gameObject;
        } else {
            result = null;
        }
        return raycastResults.Count > 0;
    }


    public bool Raycast(Vector3 position, out RaycastResult result) {
        raycastResults.Clear();
        raycastEventData.position = position;
        graphicRaycaster.Raycast(raycastEventData, raycastResults);
        if (raycastResults.Count > 0) {
            if (IgnoreImageTransparentPixels) {
                return filterImageTransparentPixel(position, raycastResults, out result);
            } else {
                result = raycastResults[0];
            }
        } else {
            result = EmptyRaycastResult;
        }
        return raycastResults.Count > 0;
    }

    /// <summary>
    /// Returns the first target in hit order that is either not an Image or an Image whose sprite
    /// pixel under the pointer has alpha above zero. Images without a sprite or texture are
    /// skipped.
    /// </summary>
    private bool filterImageTransparentPixel(Vector3 position, List<RaycastResult> targets, out RaycastResult result) {
        result = EmptyRaycastResult;
        for (int i = 0; i < targets.Count; i++) {
            RaycastResult target = targets[i];
            Image image = target.gameObject.GetComponent<Image>();
            if (image == null) {
                result = target;
                return true;
            }
            if (image.sprite == null || image.sprite.texture == null) {
                continue;
            }
            Texture2D texture = image.sprite.texture;
            Vector2 size = image.rectTransform.sizeDelta;
            // Finds the graphic's corner in screen space by projecting its position through the
            // main camera. It flips y against the screen height and subtracts pivot times
            // sizeDelta.
            Vector3 pos = Camera.main.WorldToScreenPoint(target.gameObject.transform.position);
            pos.y = Screen.currentResolution.height - pos.y;
            pos.x -= image.rectTransform.pivot.x * size.x;
            pos.y -= image.rectTransform.pivot.y * size.y;
            int x = (int)(position.x - pos.x);
            // The pointer's offset from that corner, in the same flipped space, is used directly
            // as the texel coordinate.
            int y = (int)(Screen.currentResolution.height - position.y - pos.y);
            // Texture2D.GetPixel needs a readable texture; offsets outside the rect's size count
            // as a miss.
            if (x >= 0 && y >= 0 && x < size.x && y < size.y && texture.GetPixel(x, y).a > 0f) {
                result = target;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Virtual hook; the base class reports no raycast handled.
    /// </summary>
    virtual public bool DoUpdateRaycast() {
        return false;
    }
}
