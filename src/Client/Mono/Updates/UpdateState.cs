/// <summary>
/// 自动更新状态
/// </summary>
public enum UpdateState
{
    none,
    download,
    unzip,
    update,
    complete
}

/// <summary>
/// 更新方式,串口下发1..3对应lazyUpdate/forceUpdate/testUpdate
/// </summary>
public enum UpdateMode
{
    checkOnly,
    lazyUpdate,
    forceUpdate,
    testUpdate
}
