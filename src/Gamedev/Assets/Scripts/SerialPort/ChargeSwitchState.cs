/// <summary>
/// 充电继电器开关状态
/// </summary>
public enum ChargeSwitchState
{
    none,
    open,
    closed
}
