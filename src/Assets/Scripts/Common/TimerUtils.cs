/*
 * Advances timers only when fixedUpdate is called, by Time.fixedDeltaTime per call. setCountdown
 * returns an id for a countdown with an optional periodic update handler and an optional over
 * handler that fires when elapsed time reaches seconds. setDelayCall queues a handler to run once
 * on the next fixedUpdate. Handlers run while countdownDict is being enumerated, so additions and
 * removals made meanwhile are buffered in waitingAddList and waitingRemoveList while updateWaiting
 * is set, then applied after the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class TimerUtils
    {
        
        private static TimerUtils instance;

        private Dictionary<int, CountdownOption> countdownDict = new Dictionary<int, CountdownOption>();
        private List<int> waitingRemoveList = new List<int>();
        private List<CountdownOption> waitingAddList = new List<CountdownOption>();
        /// <summary>
        /// True only during the enumeration in fixedUpdate; setCountdown and removeTimer check it
        /// to avoid changing countdownDict mid-loop.
        /// </summary>
        private bool updateWaiting;

        /// <summary>
        /// Using the delegate as the key queues each handler at most once per tick; the value draws
        /// from the countdown id sequence and is not read here.
        /// </summary>
        private Dictionary<DelayCallHandler, int> delayCallDict = new Dictionary<DelayCallHandler, int>();

        public static TimerUtils getInstance()
        {
            if (instance == null)
            {
                instance = new TimerUtils();
            }
            return instance;
        }

        /// <summary>
        /// Ids are unique across all countdowns; a countdown created inside a handler enters the
        /// dictionary only after the current pass, so it first advances on the next call.
        /// </summary>
        public int setCountdown(float seconds, CountdownOverHandler overHandler, CountdownUpdateHandler updateHandler = null,
            float updateInterval = 1.0f, int updateRepeated = 1)
        {
            var option = new CountdownOption(seconds, overHandler, updateHandler, updateInterval, updateRepeated);
            if (updateWaiting)
            {
                this.waitingAddList.Add(option);
            }
            else
            {
                this.countdownDict.Add(option.id, option);
            }
            return option.id;
        }

        /// <summary>
        /// During a pass, an existing timer is destroyed at once so it fires nothing more in that
        /// pass, and is removed afterwards; a timer still waiting to be added is dropped from the
        /// add list. An unknown id is ignored.
        /// </summary>
        public void removeTimer(int id)
        {
            if (updateWaiting)
            {
                CountdownOption option;
                if (countdownDict.TryGetValue(id, out option))
                {
                    option.destroy();
                    waitingRemoveList.Add(id);
                }
                else
                {
                    int waitingAddCount = this.waitingAddList.Count;
                    if (waitingAddCount > 0)
                    {
                        for (int i = 0; i < waitingAddCount; i++)
                        {
                            if (waitingAddList[i].id == id)
                            {
                                this.waitingAddList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                return;
            }
            if (this.countdownDict.ContainsKey(id))
            {
                this.countdownDict.Remove(id);
            }
        }

        public void setDelayCall(DelayCallHandler callHandler)
        {
            if (!this.delayCallDict.ContainsKey(callHandler))
            {
                this.delayCallDict.Add(callHandler, CountdownOption.newId);
            }
        }

        /// <summary>
        /// Delay calls are copied out and the dictionary cleared before any runs, so a handler that
        /// calls setDelayCall is queued for the next tick.
        /// </summary>
        public void fixedUpdate()
        {
            if (delayCallDict.Count > 0)
            {
                Dictionary<DelayCallHandler, int>.KeyCollection keys = delayCallDict.Keys;
                var handlerArr = new DelayCallHandler[delayCallDict.Count];
                keys.CopyTo(handlerArr, 0);
                delayCallDict.Clear();
                foreach (var item in handlerArr)
                {
                    item();
                }
            }

            if (countdownDict.Count == 0) return;

            var interval = Time.fixedDeltaTime;
            this.updateWaiting = true;
            foreach (var option in countdownDict.Values)
            {
                option.time += interval;
                if (option.isNeedUpdateCall)
                {
                    // Rounds to milliseconds to stop float drift, so with 0.02-second steps and an
                    // interval of 1, updateTime reaches exactly 1.000 after 50 ticks.
                    option.updateTime = Mathf.Round((option.updateTime + interval) * 1000) * 0.001f;
                    if (option.updateTime >= option.updateInterval)
                    {
                        float remainSeconds = Mathf.Max(option.seconds - option.time, 0);
                        // With updateRepeated above 1, a long tick can catch up on several
                        // intervals, up to that count. With interval 0.01, a step of 0.02 and 3
                        // repeats, there are two calls, and each gets the same remainSeconds.
                        if (option.updateRepeated > 1)
                        {
                            int _repeated = option.updateRepeated;
                            while (option.isNeedUpdateCall && option.updateTime >= option.updateInterval && _repeated > 0)
                            {
                                option.updateTime -= option.updateInterval;
                                option.updateHandler(remainSeconds);
                                _repeated--;
                            }
                            // Discards any whole intervals that the repeat limit did not cover,
                            // keeping only the fraction.
                            option.updateTime %= option.updateInterval;
                        }
                        else
                        {
                            // A single call per tick: any extra whole intervals that passed are
                            // dropped by the modulo.
                            option.updateTime %= option.updateInterval;
                            option.updateHandler(remainSeconds);
                        }
                    }
                }
                if (option.time >= option.seconds)
                {
                    // 达到设置时间时执行注册的函数
                    this.waitingRemoveList.Add(option.id);
                    // The handler is saved and the timer destroyed before the call, so the timer
                    // is already inert while the handler runs; its id is already on the removal
                    // list for this pass.
                    if (option.isNeedOverCall)
                    {
                        var _overHandler = option.overHandler;
                        option.destroy();
                        _overHandler();
                    }
                    else
                    {
                        option.destroy();
                    }
                }
            }
            this.updateWaiting = false;

            // Removals are applied before additions, after the enumeration has finished.
            if (waitingRemoveList.Count > 0)
            {
                for (int i = 0, count = waitingRemoveList.Count; i < count; i++)
                {
                    this.countdownDict.Remove(this.waitingRemoveList[i]);
                }
                waitingRemoveList.Clear();
            }
            if (waitingAddList.Count > 0)
            {
                for (int i = 0, count = waitingAddList.Count; i < count; i++)
                {
                    this.countdownDict.Add(this.waitingAddList[i].id, this.waitingAddList[i]);
                }
                waitingAddList.Clear();
            }
        }

    }

    /// <summary>
    /// State for one countdown: elapsed time, time within the current update interval, and the
    /// handlers with flags saying whether each may still fire.
    /// </summary>
    class CountdownOption
    {
        public int id { get; private set; }
        private static int nextId = 1;

        /// <summary>
        /// Post-increment from 1, so ids start at 1 and 0 is never issued; delay calls draw from
        /// the same sequence.
        /// </summary>
        internal static int newId
        {
            get
            {
                return nextId++;
            }
        }

        public bool isNeedOverCall
        {
            get;
            private set;
        }
        public bool isNeedUpdateCall
        {
            get;
            private set;
        }
        public CountdownOverHandler overHandler;

        public CountdownUpdateHandler updateHandler;
        public float updateInterval;
        public int updateRepeated;
        
        public float seconds;
        public float time;
        public float updateTime;

        public CountdownOption(float seconds, CountdownOverHandler overHandler, CountdownUpdateHandler updateHandler,
            float updateInterval, int updateRepeated)
        {
            id = newId;
            this.seconds = seconds;
            if (overHandler != null)
            {
                this.overHandler = overHandler;
                isNeedOverCall = true;
            }
            if (updateHandler != null)
            {
                this.updateHandler = updateHandler;
                this.updateInterval = updateInterval;
                this.updateRepeated = updateRepeated;
                isNeedUpdateCall = true;
                // Checked only when an update handler is given, and the exception is thrown after
                // the fields have been set.
                if (updateInterval <= 0)
                {
                    throw new Exception("updateInterval必须大于0");
                }
            }
        }

        /// <summary>
        /// Clears both flags so fixedUpdate skips this timer's handlers; the object stays in the
        /// dictionary until the pending removals are applied.
        /// </summary>
        public void destroy()
        {
            this.isNeedUpdateCall = false;
            isNeedOverCall = false;
            if (overHandler != null)
            {
                this.overHandler = null;
            }
            if (updateHandler != null)
            {
                updateHandler = null;
            }
        }
    }

}
