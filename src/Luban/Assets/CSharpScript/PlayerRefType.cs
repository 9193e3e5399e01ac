using UnityEngine;


/// <summary>
/// Storage keys for PlayerPrefs. The string values, not the constant names, are what persist.
/// Changing a value orphans any data already saved under it.
/// </summary>
public class PlayerRefType
{
    public const string ACOUNT = "ACOUNT";
    /// <summary>
    /// 音乐音量
    /// </summary>
    public const string MUSIC = "MUSIC";

    /// <summary>
    /// 音乐静音
    /// 1 静音
    /// 0 播放
    /// </summary>
    public const string MUSIC_MUTE = "MUSIC_MUTE";

    public const string SOUND = "SOUND";

    /// <summary>
    /// 振动
    /// 1 打开振动
    /// 0 关闭振动
    /// </summary>
    public const string VIBRATOR = "VIBRATOR";

    /// <summary>
    /// The stored key has no underscore, unlike the constant name; keep it as is or saved modes are
    /// lost.
    /// </summary>
    public const string GAME_MODE = "GAMEMODE";

    public const string GAME_VOLUMN = "GAME_VOLUMN";

    /// <summary>
    /// 自动循环小金鱼 0
    /// </summary>
    public const string AUTO_LOOP_GIFT_FISH = "AUTO_LOOP_GIFT_FISH";


    /// <summary>
    /// 授权验证本地KEY
    /// </summary>
    public const string LICENSE_KEY = "LICENSE_KEY";

    /// <summary>
    /// 授权ID
    /// </summary>
    public const string LICENSE_ACTIVE = "LICENSE_ACTIVE";

    /// <summary>
    /// 废弃
    /// </summary>
    public const string BACK_UP_URL = "BACK_UP_URL";

    /// <summary>
    /// 启动自动更新
    /// </summary>
    public const string AUTO_CHECK_UPDATE = "AUTO_CHECK_UPDATE";


    /// <summary>
    /// 语言设置
    /// </summary>
    public const string LANG = "LANG";


    /// <summary>
    /// 定时关机时间设置
    /// </summary>
    public const string SHUTDOWN_TIME = "SHUTDOWN_TIME";

    /// <summary>
    /// 游戏初始化需要的币值：弹弓自动射击的默认币值
    /// </summary>
    public const string COIN_VALUE = "COIN_VALUE";


    /// <summary>
    /// 失效本地游戏列表
    /// </summary>
    public const string INVALID_IDS = "INVALID_IDS";

    /// <summary>
    /// 隐藏本地游戏列表
    /// </summary>
    public const string HIDE_IDS = "HIDE_IDS";
    
    /// <summary>
    /// 日志上报过的版本号
    /// 在版本升级后需要上报安装日志
    /// </summary>
    public const string REPORT_VERSION = "REPORT_VERSION";

    /// <summary>
    /// 设备唯一标识符
    /// </summary>
    public const string DEVICE_ID = "DEVICE_ID";

    /// <summary>
    /// 记录正在下载的游戏基础配置ID
    /// </summary>
    public const string DOWNLOADING_GAME_ID = "DOWNLOADING_GAME_ID";

    /// <summary>
    /// 记录已下载游戏列表
    /// </summary>
    public const string DOWNLOADED_GAMES = "DOWNLOADED_GAMES";

    /// <summary>
    /// 记录游戏列表被disable的游戏，在配置表中应该是存在的，比如之前是新游戏，现在由于某些原因在发布版本的s导表里面去除了
    /// 这个时候游戏列表改变了但是可能配置表里面没有改变导致检查资源更新时列表数量不一致无法进行
    /// </summary>
    public const string GAME_LIST_DIRTY = "GAME_LIST_DIRTY";
}
