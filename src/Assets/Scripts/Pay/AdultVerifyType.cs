/// <summary>
/// 未成年实名验证开关,串口下发1..3对应Q/Y/N
/// </summary>
public enum AdultVerifyType
{
    None,
    /// <summary>查询</summary>
    Q,
    /// <summary>开启</summary>
    Y,
    /// <summary>关闭</summary>
    N
}
