namespace common.constant
{
    /// <summary>
    /// 界面关心的消息名,同ModelMessageType
    /// </summary>
    public class MessageTag : ModelMessageType
    {
    }

    public class Tag
    {
        /// <summary>
        /// 可点击选中的游戏项
        /// </summary>
        public const string Target = "Target";
    }
}
