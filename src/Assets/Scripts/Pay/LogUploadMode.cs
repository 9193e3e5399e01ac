/// <summary>
/// 日志上传方式,串口下发1..3对应current/pre/all
/// </summary>
public enum LogUploadMode
{
    none,
    /// <summary>当前日志</summary>
    current,
    /// <summary>上次日志</summary>
    pre,
    /// <summary>当前和上次日志</summary>
    all,
    /// <summary>支付日志</summary>
    pay,
    /// <summary>更新失败日志</summary>
    update_fail,
    /// <summary>下载游戏失败日志</summary>
    download_game_fail
}
