/// <summary>
/// 游戏状态(lo.GameSetting.status)
/// </summary>
public enum GameStatus {
    /// <summary>
    /// 已安装的普通游戏
    /// </summary>
    normal = 0,
    /// <summary>
    /// 新游戏:需在线或U盘下载,下载完成前不显示
    /// </summary>
    add = 1,
    /// <summary>
    /// 已下架:启动时删除本地文件,不显示
    /// </summary>
    delete = 2,
}

/// <summary>
/// 游戏类型(lo.GameSetting.type),与大厅TAB下标一一对应
/// </summary>
public enum GameType {
    /// <summary>
    /// 推荐游戏(TAB 0,按 recomment 显示,不作为游戏的类型)
    /// </summary>
    TuiJianYouXi = 0,
    /// <summary>
    /// 角色扮演
    /// </summary>
    JueSeBanYan = 1,
    /// <summary>
    /// 体育竞技
    /// </summary>
    TiYuJingJi = 2,
    /// <summary>
    /// 休闲娱乐
    /// </summary>
    XiuXianYuLe = 3,
    /// <summary>
    /// 驾驶竞技
    /// </summary>
    JiaShiJingJi = 4,
    /// <summary>
    /// 格斗游戏
    /// </summary>
    GeDouYouXi = 5,
    /// <summary>
    /// 冒险解密
    /// </summary>
    MaoXianJieMi = 6,
    /// <summary>
    /// 恐怖游戏(TAB隐藏)
    /// </summary>
    KongBuYouXi = 7,
    /// <summary>
    /// 宝藏小馆
    /// </summary>
    BaoZangXiaoGuan = 8,
}
