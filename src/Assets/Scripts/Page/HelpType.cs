/// <summary>
/// 帮助界面显示类型,数值同GameHelpMode
/// </summary>
public enum HelpType
{
    off,
    qrCode,
    renew,
    shutdown
}
