/*
 * Turns a pressed UI element into an auto-repeating button. A press fires onMouseDownHandler once,
 * and while the pointer stays down a TimerUtils timer calls mousedownInterval, which fires the
 * handler again after mouseDownDuration and then every mouseDownInterval seconds. Start wires
 * pointer down, up and exit through an EventTrigger. Up, exit, stop, disabling the component or
 * turning autoRepeat off all remove the timer, and timerId keeps at most one timer registered at a
 * time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using common;

namespace component
{
    [AddComponentMenu("RepeatButton")]
    public class RepeatButton : MonoBehaviour
    {
        /// <summary>
        /// Receives the button itself, both for the first press and for every repeat.
        /// </summary>
        public delegate void OnMouseDownHandler(RepeatButton button);

        public OnMouseDownHandler onMouseDownHandler;


        /// <summary>
        /// Seconds the pointer must stay down before the first repeat; mouseDownInterval is the gap
        /// between later repeats.
        /// </summary>
        public float mouseDownDuration = 0.5f;
        public float mouseDownInterval = 0.1f;
        /// <summary>
        /// A press within this many seconds of the last accepted press does not fire the handler;
        /// zero or less turns the check off.
        /// </summary>
        public float mouseDownIgnoreDuration;

        private float lastMousedownTime;

        private bool _autoRepeat = true;

        /// <summary>
        /// 是否自动重复触发
        /// </summary>
        public bool autoRepeat
        {
            get { return _autoRepeat; }
            set
            {
                _autoRepeat = value;
                // Turning repeat off drops any running timer, while turning it on starts nothing
                // until the next press.
                if (!value)
                {
                    removeTimer();
                }
            }
        }

        /// <summary>
        /// Zero means no timer is registered; addTimer and removeTimer both test it.
        /// </summary>
        private int timerId;
        private float duration;

        // Use this for initialization
        void Start()
        {
            EventTrigger.Entry mousedownEntry = new EventTrigger.Entry();
            mousedownEntry.eventID = EventTriggerType.PointerDown;
            mousedownEntry.callback.AddListener(mouseDownHandler);
            EventTrigger.Entry mouseupEntry = new EventTrigger.Entry();
            mouseupEntry.eventID = EventTriggerType.PointerUp;
            mouseupEntry.callback.AddListener(mouseUpHandler);

            // Exit goes to mouseUpHandler too, so dragging off the button ends the repeat.
            EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry();
            pointerExitEntry.eventID = EventTriggerType.PointerExit;
            pointerExitEntry.callback.AddListener(mouseUpHandler);

            // Reuses an existing EventTrigger so entries already on it are kept, and these three
            // are appended.
            EventTrigger trigger = transform.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = transform.gameObject.AddComponent<EventTrigger>();
            }
            if (trigger.triggers == null)
            {
                trigger.triggers = new List<EventTrigger.Entry>();
            }
            trigger.triggers.Add(mousedownEntry);
            trigger.triggers.Add(mouseupEntry);
            trigger.triggers.Add(pointerExitEntry);
        }

        /// <summary>
        /// 停止重新触发，由外部使用
        /// </summary>
        public void stop()
        {
            removeTimer();
        }


        private void mouseUpHandler(BaseEventData arg)
        {
            removeTimer();
        }

        private void mouseDownHandler(BaseEventData arg)
        {
            // The hold time restarts on each press, and the timer starts before the ignore check,
            // so an ignored press can still repeat if held.
            duration = 0;
            if (autoRepeat)
            {
                addTimer();
            }

            if (mouseDownIgnoreDuration > 0)
            {
                if (Time.time - lastMousedownTime < mouseDownIgnoreDuration)
                {
                    return;
                }
            }
            // Only accepted presses update the timestamp, so the ignore window is measured from
            // the last press that fired.
            lastMousedownTime = Time.time;
            if (onMouseDownHandler != null)
            {
                onMouseDownHandler(this);
            }
        }

        private void addTimer()
        {
            if (timerId == 0)
            {
                // Registers mousedownInterval with TimerUtils, passing float.MaxValue and
                // Time.fixedDeltaTime; the callback advances duration by that same step on each
                // call.
                timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, mousedownInterval, Time.fixedDeltaTime);
            }
        }

        private void removeTimer()
        {
            if (timerId > 0)
            {
                TimerUtils.getInstance().removeTimer(timerId);
                // Reset so a later addTimer can register again.
                timerId = 0;
            }
        }

        void mousedownInterval(float remains)
        {
            float lastDuration = duration;
            duration += Time.fixedDeltaTime;
            // With mouseDownDuration 0.5, mouseDownInterval 0.1 and a 0.02 step, the call whose
            // step crosses 0.5 fires the first repeat.
            if (lastDuration < mouseDownDuration && duration >= mouseDownDuration)
            {
                if (onMouseDownHandler != null)
                {
                    onMouseDownHandler(this);
                }
            }
            else if (lastDuration > mouseDownDuration)
            {
                // Counts whole intervals since the first repeat: going from 0.68 to 0.70 raises
                // the count from 1 to 2 and fires, while going from 0.60 to 0.62 stays at 1 and
                // does not.
                int lastIndex = (int)((lastDuration - mouseDownDuration) / mouseDownInterval);
                int index = (int)((duration - mouseDownDuration) / mouseDownInterval);
                if (lastIndex < index)
                {
                    if (onMouseDownHandler != null)
                    {
                        onMouseDownHandler(this);
                    }
                }
            }
        }

        private void OnDisable()
        {
            // Stops the timer so a button disabled while held does not keep repeating.
            removeTimer();
        }
    }
}
