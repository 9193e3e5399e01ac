/*
 * Declares a callback type that takes a Unity pointer event.
 */
using UnityEngine.EventSystems;

namespace component
{
    public delegate void OnPointerEventHandler(PointerEventData eventData);
}
