using UnityEngine;


namespace common
{
    /// <summary>
    /// 订阅某条消息，消息来了之后的处理
    /// </summary>
    public interface IModelMessageCare
    {
        /// <summary>
        /// 关心哪些消息动作
        /// </summary>
        MessageAction[] CareMessageActions { get; }

        /// <summary>
        /// 关心哪些类型的消息
        /// </summary>
        string[] CareMessages { get; }

        /// <summary>
        /// 拿到数据
        /// </summary>
        /// <param name="type"></param>
        void UpdateData(string type);
    }
}
