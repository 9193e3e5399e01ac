/// <summary>
/// Module numbers that VoTransfer compares against the command divided by 100.
/// </summary>
public class ModuleType
{
    public const int LOGIN = 10;            // 登录模块
    public const int ROLE = 11;				// 玩家模块
    public const int LOL = 90;              // LOL
}
