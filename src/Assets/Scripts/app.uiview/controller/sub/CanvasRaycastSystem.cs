/*
 * Lets canvases that hold a CanvasRaycaster raycast in a fixed order, topmost first, stopping at
 * the first hit, and only on frames where RayHitTest.IsHit is true. The ordered list is rebuilt
 * lazily. Refresh, called from anywhere or when a cached raycaster has been destroyed, sets a
 * shared dirty flag, and the next qualifying Update rebuilds the list. With UseOnlyGamePlaying
 * set, nothing runs unless CommonModel reports the game started and not ended.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
///	当隶属于一个Canvas，且该系统会用自身的raycaster去检测，不会受UGUI屏蔽
///	需要配合ModelMessageCarer使用!!!!!
/// </summary>
public class CanvasRaycastSystem : MonoBehaviour {
    /// <summary>
    /// Shared by every instance, so one Refresh call marks all of them stale; it starts true so the
    /// first qualifying frame builds the list.
    /// </summary>
    static bool dirty = true;

    public static void Refresh() {
        dirty = true;
    }

    private List<CanvasRaycastOrder> canvasRaycastOrders = new List<CanvasRaycastOrder>();

    public bool UseOnlyGamePlaying = true;

    private void Update() {
        if (UseOnlyGamePlaying) {
            if (!CommonModel.getInstance().IsStarted || CommonModel.getInstance().IsEnded)
                return;
        }
        if (RayHitTest.IsHit) {
            if (dirty) {
                dirty = false;
                RefreshNow();
            }
            CheckRaycast();
        }
    }

    private void RefreshNow() {
        CanvasRaycaster[] raycasters = FindObjectsOfType<CanvasRaycaster>();
        canvasRaycastOrders.Clear();
        for (int i = 0; i < raycasters.Length; i++) {
            CanvasRaycastOrder order = new CanvasRaycastOrder();
            CanvasRaycaster raycaster = raycasters[i];
            order.canvasRaycaster = raycaster;
            order.layerIndex = raycaster.canvas.sortingLayerID;
            // Sorting order is scaled by int.MaxValue so it outweighs the tie-breaker i * 0.0001,
            // which keeps FindObjectsOfType order among equal orders; e.g. order 2 at index 3
            // gives 2 * 2147483647 + 0.0003.
            order.sortIndex = raycaster.canvas.sortingOrder * (double)int.MaxValue + i * 0.0001f;
            canvasRaycastOrders.Add(order);
        }
        if (canvasRaycastOrders.Count > 1)
            canvasRaycastOrders.Sort(new CanvasRaycastOrderComparer());
    }

    private void CheckRaycast() {
        int count = canvasRaycastOrders.Count;
        if (count == 0)
            return;
        // The comparer sorts ascending, so the topmost canvas is last and is tried first.
        for (int i = count - 1; i >= 0; i--) {
            CanvasRaycastOrder order = canvasRaycastOrders[i];
            // A destroyed raycaster marks the list stale and skips raycasting for this frame; the
            // rebuild happens on the next qualifying frame.
            if (order.canvasRaycaster == null || order.canvasRaycaster.gameObject == null) {
                Refresh();
                return;
            }
            // Inactive raycasters are skipped, and the first one whose DoUpdateRaycast returns
            // true stops every canvas below it from raycasting.
            if (order.canvasRaycaster.gameObject.activeInHierarchy && order.canvasRaycaster.DoUpdateRaycast()) {
                break;
            }
        }
    }
}

internal class CanvasRaycastOrder {
    public CanvasRaycaster canvasRaycaster;
    public int layerIndex;
    public double sortIndex;
}

internal class CanvasRaycastOrderComparer : IComparer<CanvasRaycastOrder> {
    /// <summary>
    /// Sorts by sorting layer ID first, then by the combined sortIndex, both ascending.
    /// </summary>
    public int Compare(CanvasRaycastOrder x, CanvasRaycastOrder y) {
        if (x.layerIndex < y.layerIndex) {
            return -1;
        } else if (x.layerIndex > y.layerIndex) {
            return 1;
        }

        if (x.sortIndex < y.sortIndex) {
            return -1;
        } else if (x.sortIndex > y.sortIndex) {
            return 1;
        }
        return 0;
    }
}
