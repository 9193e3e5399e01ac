/*
 * Unity component that passes pointer click, down and up events from the EventSystem to optional
 * delegates set by other code; a delegate that is null is skipped, so a trigger with none assigned
 * ignores input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace component
{
    public class PointerEventTrigger : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
    {
        public OnPointerEventHandler onClickHandler;

        public OnPointerEventHandler onPointerDownHandler;

        public OnPointerEventHandler onPointerUpHandler;

        /// <summary>
        /// Unity raises a click after OnPointerUp, and only when the press and the release land on
        /// the same object.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (this.onClickHandler != null)
            {
                this.onClickHandler(eventData);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this.onPointerDownHandler != null)
            {
                this.onPointerDownHandler(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (this.onPointerUpHandler != null)
            {
                this.onPointerUpHandler(eventData);
            }
        }
    }
}
