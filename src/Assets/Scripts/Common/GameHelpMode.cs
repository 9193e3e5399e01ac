/// <summary>
/// 游戏中覆盖提示的模式
/// </summary>
public enum GameHelpMode
{
    off,
    help,
    renew,
    shutdown
}
