/// <summary>
/// 模型消息名,同ModelMessageType
/// </summary>
public class EventName : ModelMessageType
{
    public const string Right_PAY_COIN = RIGHT_PAY_COIN;
}
