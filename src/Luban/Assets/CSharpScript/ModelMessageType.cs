/*
 * Defines the fixed string keys that name messages passed around the application, loosely grouped
 * into login and socket state, game play and scoring, serial-port input and coins, settings, user
 * session, and game list changes. The class holds no state and no methods, so senders and
 * listeners agree on a message only by using the same string value. Most values repeat their
 * constant name, but not all: GAME_COMBO_CLEVER carries "GAME_COMBO_BOMB" and RIGHT_PAY_COIN
 * carries "Right_PAY_COIN". Code should therefore always reference the constant rather than retype
 * its text.
 */
using UnityEngine;

/// <summary>
/// These are const fields, so C# copies each value into every compiled caller. Changing a value
/// means rebuilding all code that uses it, or the two sides will stop matching.
/// </summary>
public class ModelMessageType
{

    public const string LOGIN = "LOGIN";

    public const string FORCE_LOGOUT = "FORCE_LOGOUT";

    /// <summary>
    /// The three socket keys are separate values. A handler matching one of them receives nothing
    /// sent under the other two, so code that tracks connection state has to handle each key.
    /// </summary>
    public const string SOCKET_UN_CONNECTE = "SOCKET_UN_CONNECTE";

    public const string SOCKET_DISCONNECTE = "SOCKET_DISCONNECTE";

    public const string SOCKET_CONNECTED = "SOCKET_CONNECTED";

    public const string USER_RECONNECTE = "USER_RECONNECTE";

    public const string FULLSCREEN_ENTER = "FULLSCREEN_ENTER";

    public const string FULLSCREEN_EXIT = "FULLSCREEN_EXIT";

    /// <summary>
    /// Keys match only as whole strings, so this general score key and the left and right side
    /// variants below are three independent messages. Code that sends a side-specific update does
    /// not also trigger listeners on this key unless it sends both.
    /// </summary>
    public const string GAME_SCORE_UPDATE = "GAME_SCORE_UPDATE";

    public const string GAME_SCORE_LEFT_SIDE_UPDATE = "GAME_SCORE_LEFT_SIDE_UPDATE";

    public const string GAME_SCORE_RIGHT_SIDE_UPDATE = "GAME_SCORE_RIGHT_SIDE_UPDATE";

    public const string GAME_SELECT = "GAME_SELECT";

    public const string GAME_BOSS_HP_UPDATE = "GAME_BOSS_HP_UPDATE";

    public const string GAME_BOSS_LEAVE = "GAME_BOSS_LEAVE";

    public const string GAME_BOSS_COMING = "GAME_BOSS_COMING";

    /// <summary>
    /// 玩游戏流水,服务器那边记录
    /// </summary>
    public const string GAME_START = "GAME_START";

    /// <summary>
    /// 结束玩游戏流水,服务器那边记录
    /// </summary>
    public const string GAME_OVER = "GAME_OVER";

    /// <summary>
    /// 玩游戏赢取结果
    /// </summary>
    public const string GAME_RESULT = "GAME_RESULT";

    /// <summary>
    /// 上传游戏统计记录
    /// </summary>
    public const string GAME_STATICS = "GAME_STATICS";

    /// <summary>
    /// 玩游戏认输，强制退出, current appId
    /// </summary>
    public const string GAME_FAIL = "GAME_FAIL";

    /// <summary>
    /// 体验游戏退出
    /// </summary>
    public const string GAME_TEST_QUIT = "GAME_TEST_QUIT";

    /// <summary>
    /// 连击
    /// </summary>
    public const string GAME_COMBO_HIT = "GAME_COMBO_HIT";

    /// <summary>
    /// 精准提示
    /// </summary>
    public const string GAME_COMBO_CLEVER = "GAME_COMBO_BOMB";

    /// <summary>
    /// 自动射击状态改变
    /// </summary>
    public const string GAME_AUTO_UPDATE = "GAME_AUTO_UPDATE";

    /// <summary>
    /// 切换模式
    /// </summary>
    public const string GAME_MODE_UPDATE = "GAME_MODE_UPDATE";

    /// <summary>
    /// 置顶小金鱼icon显示
    /// </summary>
    public const string GAME_AUTO_LOOP_GIFT_FISH_ICON_VISIBLE = "GAME_AUTO_LOOP_GIFT_FISH_ICON_VISIBLE";

    /// <summary>
    /// 授权验证
    /// </summary>
    public const string GAME_LICENSE_VIRIFY = "GAME_LICENSE_VIRIFY";

    /// <summary>
    /// 清除缓存
    /// </summary>
    public const string GAME_GC = "GAME_GC";

    /// <summary>
    /// 合盘 / 分盘
    /// </summary>
    public const string GAME_VOLUMN_CHANGE = "GAME_VOLUMN_CHANGE";


    /// <summary>
    /// 游戏设置更新
    /// </summary>
    public const string GAME_SETTING_ADJUST_UPDATE = "GAME_SETTING_ADJUST_UPDATE";


    /// <summary>
    /// 弹弓投掷器按下
    /// </summary>
    public const string SERIAL_PORT_KEY_DOWN = "SERIAL_PORT_KEY_DOWN";

    /// <summary>
    /// 弹弓投掷器抬起
    /// </summary>
    public const string SERIAL_PORT_KEY_UP = "SERIAL_PORT_KEY_UP";

    /// <summary>
    /// 弹弓按钮状态刷新
    /// </summary>
    public const string SERIAL_PORT_ALL_KEY_REFRESH = "SERIAL_PORT_ALL_KEY_REFRESH";

    /// <summary>
    /// 弹弓投掷器按住期间
    /// </summary>
    public const string SERIAL_PORT_KEY_PRESS = "SERIAL_PORT_KEY_PRESS";

    /// <summary>
    /// 口水币1硬件上投币
    /// </summary>
    public const string SERIAL_PORT_PAY_COIN_1 = "SERIAL_PORT_PAY_COIN_1";

    /// <summary>
    /// 口水币2上投币
    /// </summary>
    public const string SERIAL_PORT_PAY_COIN_2 = "SERIAL_PORT_PAY_COIN_2";

    /// <summary>
    /// 退口水币
    /// </summary>
    public const string PAY_COIN_UPDATE    =    "PAY_COIN_UPDATE";


    public const string LANGUAGE_UPDATE = "LANGUAGE_UPDATE";

    public const string ROUND_VS_UPDATE = "ROUND_VS_UPDATE";

    public const string ROUND_GAME_START = "ROUND_GAME_START";

    public const string BULL_GOAL_UPDATE = "BULL_GOAL_UPDATE";

    public const string LEFT_PAY_COIN = "LEFT_PAY_COIN";

    /// <summary>
    /// Unlike the other keys, this value has a mixed-case prefix. Ordinal string comparison is
    /// case-sensitive, so "RIGHT_PAY_COIN" typed by hand would not match; use this constant on both
    /// sides.
    /// </summary>
    public const string RIGHT_PAY_COIN = "Right_PAY_COIN";

    /// <summary>
    /// 应用程序设置为游戏空闲状态
    /// 用于看门狗的自检重启（参阅 watchdog/injection.mono.js）
    /// </summary>
    public const string GAME_IDLE = "GAME_IDLE";

    /// <summary>
    /// 应用程序设置为某个游戏的运行进行状态
    /// 用于看门狗的自检重启（参阅 watchdog/injection.mono.js）
    /// </summary>
    public const string GAME_ACTIVE = "GAME_ACTIVE";

    /// <summary>
    /// 打开游戏设置面板
    /// </summary>
    public const string GAME_SETTING_OPEN = "GAME_SETTING_OPEN";
    /// <summary>
    /// 关闭游戏设置面板
    /// </summary>
    public const string GAME_SETTING_CLOSE = "GAME_SETTING_CLOSE";


    /// <summary>
    /// 关闭游戏
    /// </summary>
    public const string CLOSE_GAME = "CLOSE_GAME";

    /// <summary>
    /// 登录成功的话,可以拿到QRCode图片地址
    /// </summary>
    public const string QRCODE_URL_UPDATE = "QRCODE_URL_UPDATE";


    public const string DEVICE_ID_UPDATE = "DEVICE_ID_UPDATE";


    /// <summary>
    /// 网页是否在线 qrcode state event 
    /// </summary>
    public const string QRCODE_ONLINE_STATE_UPDATE = "QRCODE_ONLINE_STATE_UPDATE";

    public const string USER_INFO_UPDATE = "USER_INFO_UPDATE";

    public const string USER_HEAD_LOADED = "USER_HEAD_LOADED";

    public const string USER_ADD_TIME = "USER_ADD_TIME";

    public const string USER_COST_TIME = "USER_COST_TIME";

    public const string USER_LOGOUT = "USER_LOGOUT";

    public const string USER_LOGOUT_BEFORE = "USER_LOGOUT_BEFORE";

    public const string HELP_MODE_UPDATE = "HELP_MODE_UPDATE";

    public const string RENEW_STATE_UPDATE = "RENEW_STATE_UPDATE";
    
    public const string VIDEO_PLAYER_START = "VIDEO_PLAYER_START";

    public const string SEAT_STATE_UPDATE = "SEAT_STATE_UPDATE";

    public const string USER_LOGOUT_COUNTDOWN_UPDATE = "USER_LOGOUT_COUNTDOWN_UPDATE";

    public const string AUTO_UPDATE_STATE = "AUTO_UPDATE_STATE";

    /// <summary>
    /// The game-list keys are four distinct values with no shared prefix in their text. Code
    /// reacting to any change of the saved game list must handle each value separately.
    /// </summary>
    public const string GAME_SAVE_LIST_UPDATE = "GAME_SAVE_LIST_UPDATE";
    public const string DELETE_GAME = "DELETE_GAME";
    public const string ADD_GAME = "ADD_GAME";
    public const string HIDE_GAME = "HIDE_GAME";
}
