using System.Collections.Concurrent;
using System.Collections.Generic;

namespace common
{
    /// <summary>
    /// 通知
    /// </summary>
    public class Notification
    {
        /// <summary>协议号,非协议通知为0</summary>
        public int cmd;
        /// <summary>通知名,协议通知为协议号</summary>
        public string name;
        public object data;
        public object clientData;

        public Notification(string name, object data, int cmd = 0, object clientData = null)
        {
            this.name = name;
            this.data = data;
            this.cmd = cmd;
            this.clientData = clientData;
        }
    }

    /// <summary>
    /// 通知中心:任意线程投递,主线程分发给registNotification注册的回调
    /// </summary>
    public class NotificationManager
    {
        private static NotificationManager instance;

        private Dictionary<string, List<NotificationCallback>> callbacks = new Dictionary<string, List<NotificationCallback>>();
        private ConcurrentQueue<Notification> notifications = new ConcurrentQueue<Notification>();

        public static NotificationManager getInstance()
        {
            if (instance == null)
            {
                instance = new NotificationManager();
            }
            return instance;
        }

        public void registNotification(string name, NotificationCallback callback)
        {
            List<NotificationCallback> list;
            if (!callbacks.TryGetValue(name, out list))
            {
                list = new List<NotificationCallback>();
                callbacks.Add(name, list);
            }
            if (!list.Contains(callback))
            {
                list.Add(callback);
            }
        }

        /// <summary>
        /// 投递通知,可在任意线程调用,下一帧在主线程分发
        /// </summary>
        public void post(Notification notification)
        {
            notifications.Enqueue(notification);
        }

        public void post(string name, object data)
        {
            post(new Notification(name, data));
        }

        /// <summary>
        /// 经游戏服连接发送协议,tos为null时只发协议号;clientData随该协议的返回通知带回
        /// </summary>
        public void send<T>(int cmd, T tos, object clientData = null)
        {
            SocketConnector.getInstance().send(cmd, ProtoMeditor.encode(tos), clientData);
        }

        /// <summary>
        /// 主线程每帧调用,分发投递的通知
        /// </summary>
        public void update()
        {
            SocketConnector.getInstance().update();
            Notification notification;
            while (notifications.TryDequeue(out notification))
            {
                List<NotificationCallback> list;
                if (callbacks.TryGetValue(notification.name, out list))
                {
                    foreach (NotificationCallback callback in list.ToArray())
                    {
                        callback(notification);
                    }
                }
            }
        }
    }
}
