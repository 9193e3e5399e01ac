/*
 * Carries string-keyed change notices from models to subscribers. ModelBase.UpdateModel sends a
 * message type through the one shared ModelMessageManager, which calls every callback registered
 * for that type and passes the type string. ModelMessageObserver holds the types and callbacks a
 * subscriber cares about. It registers them with the manager when Enable becomes true and
 * unregisters them when it becomes false. When the subscriber is a MonoBehaviour, a
 * MonoStateListener on its GameObject drives Enable from the component's enable, disable and
 * destroy events.
 */
using System;
using System.Collections.Generic;

namespace common
{

    /// <summary>
    /// Pairs one message type with the callback to run for it; ModelMessageObserver registers each
    /// pair under its own Message.
    /// </summary>
    public struct MessageAction
    {
        public MessageAction(string message, Action<string> action)
        {
            this.Message = message;
            this.Action = action;
        }

        public string Message { get; private set; }

        public Action<string> Action { get; private set; }
    }

    public class ModelBase
    {
        /// <summary>
        /// Delivery is synchronous, so every callback registered for type has run before this
        /// returns.
        /// </summary>
        public void UpdateModel(string type)
        {
            ModelMessageManager.getInstance().sendMessage(type);
        }
    }

    /// <summary>
    /// Lazily created shared instance; each message type keeps its callbacks in registration order,
    /// and a type's list stays in the dictionary even after it is emptied.
    /// </summary>
    class ModelMessageManager
    {
        private static ModelMessageManager manager;

        private Dictionary<string, List<Action<string>>> callbacks;

        public ModelMessageManager()
        {
            callbacks = new Dictionary<string, List<Action<string>>>();
        }

        public static ModelMessageManager getInstance()
        {
            if (manager == null)
            {
                manager = new ModelMessageManager();
            }
            return manager;
        }

        public void registMessage(string type, Action<string> callback)
        {
            List<Action<string>> list = null;
            if (!callbacks.TryGetValue(type, out list))
            {
                list = new List<Action<string>>();
                callbacks.Add(type, list);
            }
            // Delegates compare by target and method, so registering the same callback twice is
            // ignored and it still runs once per send.
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        /// <summary>
        /// An unknown type or a callback that was never registered is silently ignored.
        /// </summary>
        public void unregistMessage(string type, Action<string> callback)
        {
            List<Action<string>> list = null;
            if (callbacks.TryGetValue(type, out list))
            {
                if (list.Contains(callback))
                {
                    list.Remove(callback);
                }
            }
        }

        public void sendMessage(string type)
        {
            List<Action<string>> list = null;
            if (callbacks.TryGetValue(type, out list))
            {
                if (list.Count > 0)
                {
                    // 回调中可能注销自己或其他回调,按发送时的列表通知仍在注册中的
                    var handlers = list.ToArray();
                    for (int i = 0; i < handlers.Length; i++)
                    {
                        // The Contains check skips a handler that an earlier handler removed
                        // during this same send; a handler added during the send is not in the
                        // snapshot, so it first runs on the next send.
                        if (list.Contains(handlers[i])) handlers[i].Invoke(type);
                    }
                }
            }
        }
    }

    public class ModelMessageObserver
    {
        private MessageAction[] messageActions;
        private List<string> messages;
        private Action<string> messageCallback;
        private bool enable;

        /// <summary>
        /// Throws on a null messageCare; when it is a MonoBehaviour, registration follows the
        /// component's lifecycle instead of being driven by the caller.
        /// </summary>
        public ModelMessageObserver(IModelMessageCare messageCare)
        {
            if (messageCare == null)
            {
                throw new Exception("messageCare cannot be null");
            }
            messageActions = messageCare.CareMessageActions;
            // Copies CareMessages into a new list, so later changes to the returned array do not
            // reach the observer; a null array becomes an empty list.
            messages = new List<string>(messageCare.CareMessages ?? new string[0]);
            messageCallback = messageCare.UpdateData;

            // With nothing to subscribe to, no listener is attached, and Enable stays false.
            if ((messageActions == null || messageActions.Length == 0) && messages.Count == 0)
            {
                return;
            }

            // Any other IModelMessageCare gets no lifecycle hookup, so its owner must set Enable
            // itself.
            if (messageCare is UnityEngine.MonoBehaviour)
            {
                var mb = messageCare as UnityEngine.MonoBehaviour;
                // Reuses an existing MonoStateListener, so several observers on one GameObject
                // share it and each adds its own handlers.
                var listener = mb.GetComponent<MonoStateListener>();
                if (listener == null)
                {
                    listener = mb.gameObject.AddComponent<MonoStateListener>();
                }
                listener.OnEnableHandle += OnEnableHandle;
                listener.OnDisableHandle += OnDisableHandle;
                listener.OnDestroyHandle += OnDestroyHandle;

                // If the listener is already enabled, the observer registers at once instead of
                // waiting for the next enable event.
                if (listener.enabled)
                {
                    OnEnableHandle();
                }
            }
        }

        private void OnEnableHandle()
        {
            Enable = true;
        }
        private void OnDisableHandle()
        {
            Enable = false;
        }
        private void OnDestroyHandle()
        {
            Destroy();
        }

        /// <summary>
        /// This form has no lifecycle hookup and leaves messageActions null; nothing is registered
        /// until the caller sets Enable to true, and with null or empty messages, Enable changes
        /// register nothing.
        /// </summary>
        public ModelMessageObserver(string[] messages, Action<string> updateData)
        {
            this.messages = new List<string>();
            messageCallback = updateData;
            if (messages == null || messages.Length == 0)
            {
                return;
            }
            foreach (string message in messages)
            {
                this.messages.Add(message);
            }
        }

        /// <summary>
        /// Only a real change of value acts, so setting true twice registers once. The change
        /// applies first to messageCallback under each type in messages, then to each MessageAction
        /// under its own type.
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    // Destroy leaves messages null, and this check skips it.
                    if (messages != null && messages.Count > 0)
                    {
                        if (value)
                        {
                            foreach (string item in messages)
                            {
                                ModelMessageManager.getInstance().registMessage(item, messageCallback);
                            }
                        }
                        else
                        {
                            foreach (string item in messages)
                            {
                                ModelMessageManager.getInstance().unregistMessage(item, messageCallback);
                            }
                        }
                    }
                    if (messageActions != null && messageActions.Length > 0)
                    {
                        if (value)
                        {
                            foreach (var item in messageActions)
                            {
                                ModelMessageManager.getInstance().registMessage(item.Message, item.Action);
                            }
                        }
                        else
                        {
                            foreach (var item in messageActions)
                            {
                                ModelMessageManager.getInstance().unregistMessage(item.Message, item.Action);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets Enable to false while the lists are still held, so every subscription is removed
        /// before the references are dropped; afterwards, setting Enable to true registers nothing.
        /// </summary>
        public void Destroy()
        {
            Enable = false;
            messageActions = null;
            messages?.Clear();
            messages = null;
            messageCallback = null;
        }
    }

}
