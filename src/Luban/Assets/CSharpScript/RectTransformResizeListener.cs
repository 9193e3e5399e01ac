/*
 * Forwards Unity's RectTransform size-change notification, together with the GameObject, to an
 * optional callback, and does nothing when no callback is set.
 */
using UnityEngine;

public delegate void MonoStateCallback(GameObject sender);

public class RectTransformResizeListener : MonoBehaviour
{
    /// <summary>
    /// OnRectTransformDimensionsChange被调用时触发
    /// </summary>
    public MonoStateCallback OnResizeCallback;

    private void OnRectTransformDimensionsChange()
    {
        OnResizeCallback?.Invoke(gameObject);
    }
}
