/*
 * Keeps the shared runtime state for the game and tells listeners when it changes. This covers the
 * logged-in user and their remaining paid time, the device ID parsed from the pay URL, seat
 * occupancy, round timing, coin counts, the automatic shutdown time and the JSON configuration
 * files. CommonModel and GameModel are each created on the first getInstance call and reused after
 * that. Most setters store a value and then call UpdateModel with an event name. The User setter,
 * DoAddTime, DoCostTime and Logout share WaitingCostTime, UserTimelessStartTime and the logout
 * countdown start, and they open or close the charge serial port switch according to the remaining
 * time. The play, port and logo data are loaded once and cached, while the other classes are plain
 * data holders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using common;
using lo;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// 公共数据模块
/// </summary>
public class CommonModel : ModelBase
{
    /// <summary>
    /// Steam GameId
    /// </summary>
    public static readonly int STEAM_GAME_ID = 1169;

    /// <summary>
    /// 实例
    /// </summary>
    private static CommonModel instance;
    /// <summary>
    /// 分数
    /// </summary>
    private int score;
    /// <summary>
    /// 支付宝微信支付URL
    /// </summary>
    private string payUrl;
    /// <summary>
    /// 扫码URL
    /// </summary>
    private string qrCodeUrl;

    /// <summary>
    /// 是否开机状态
    /// </summary>
    private bool online;
    /// <summary>
    /// 微信用户退出登录时间
    /// </summary>
    private float userLogoutTime;
    /// <summary>
    /// 用户信息
    /// </summary>
    private UserInfo user;
    /// <summary>
    /// 用户剩余点数为0的用户登录的起始时间
    /// </summary>
    private float UserTimelessStartTime;
    /// <summary>
    /// 用户退出登录倒计时的起始时间
    /// </summary>
    private float userLogoutCountownStartTime;
    /// <summary>
    /// 游戏等待状态的耗时;用来做余额的即时显示处理
    /// </summary>
    public float WaitingCostTime;
    /// <summary>
    /// 上次索取用户游戏时间变化的操作时间
    /// </summary>
    public float RequestUpdateCostTime;
    /// <summary>
    /// 上传间隔时间
    /// </summary>
    public readonly int RequestUpdateCostTimeInterval = 5;

    /// <summary>
    /// 游戏求助模式
    /// </summary>
    private GameHelpMode helpMode;

    /// <summary>
    /// 游戏续玩帮助显示城开关
    /// </summary>
    private bool renewHelpDisplayEnable;
    /// <summary>
    /// 续玩信息展示的时间条件
    /// </summary>
    public readonly int RenewHelpDisplayRemainsTime = 300;

    /// <summary>
    /// 用户头像地址
    /// </summary>
    public string HeadTextureUrl;

    /// <summary>
    /// 用户头像
    /// </summary>
    private Texture2D headTexture;
    /// <summary>
    /// 座位忙状态
    /// </summary>
    private bool seatBusy;
    /// <summary>
    /// 座位状态字典
    /// </summary>
    private Dictionary<int, bool> SeatStateDict = new Dictionary<int, bool>();
    /// <summary>
    /// 座位忙闲状态时起始时间
    /// </summary>
    private float SeatBusyStartTime;

    /// <summary>
    /// 维码器编号的解析规则
    /// </summary>
    private Regex DeviceReg = new Regex("device_name=\\d?([a-zA-Z]+)(\\d+)");

    #region 成人验证

    /// <summary>
    /// 已通过成人认证
    /// </summary>
    public AdultVerifyType AdultVerifyState;

    #endregion

    /// <summary>
    /// 构造函数
    /// </summary>
    public CommonModel()
    {
        // Loads and caches the play configuration first, so TotalTime and NeedCoin read the cached
        // object afterwards, and then restores any shutdown time saved by an earlier run.
        ReadPlayConfig();
        CheckAutoShutdownTime();
    }

    /// <summary>
    /// 获取公共数据模块
    /// </summary>
    /// <returns></returns>
    public static CommonModel getInstance()
    {
        // The model is built on the first call, which also reads the play config file and the
        // stored shutdown time; every later call returns that same object.
        if (instance == null)
        {
            instance = new CommonModel();
        }
        return instance;
    }

    #region 启动得到最新的游戏版本信息

    /// <summary>
    /// 自动更新时的状态文字显示
    /// </summary>
    public string UpdateText { get; set; }
    /// <summary>
    /// 设定背景文案
    /// </summary>
    /// <param name="text"></param>
    public void SetUpdateText(string text)
    {
        UpdateText = text;
        // Listeners get this change under the literal event name "AUTO_UPDATE_STATE" rather than
        // an EventName constant.
        UpdateModel("AUTO_UPDATE_STATE");
    }

    #endregion

    #region 机器自动关机时间

    /// <summary>
    /// 关机时间
    /// </summary>
    /// <returns></returns>
    public Boolean ShutdownTimeSetted { get; private set; }
    /// <summary>
    /// 自动关机的时间
    /// </summary>
    /// <returns></returns>
    public DateTime ShutdownTime { get; private set; }

    /// <summary>
    /// 启动应用检查自动关机时间
    /// </summary>
    private void CheckAutoShutdownTime()
    {
        int hour, minute;
        // GetShutdownTime reports whether a stored value exists and fills hour and minute; when it
        // reports false, ShutdownTime is never assigned here.
        ShutdownTimeSetted = PlayerRefUtils.GetShutdownTime(out hour, out minute);
        if (ShutdownTimeSetted)
        {
            // A stored value outside 0–23 hours or 0–59 minutes turns the flag back off, so
            // nothing schedules a shutdown from bad stored data, and the value is only logged.
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
            {
                ShutdownTimeSetted = false;
                Log.Instance.Info(string.Format("开机检查,无效的自动关机时间:{0:d2}时{1:d2}分", hour, minute));
            }
            else
            {
                ResetShutdownDateTime(hour, minute);
                Log.Instance.Info(string.Format("开机检查,已设置过自动关机时间:{0:d2}时{1:d2}分", hour, minute));
            }
        }
    }
    /// <summary>
    /// 设定自动关机时间
    /// </summary>
    /// <returns></returns>
    public void SetAutoShutdownTime(int hour, int minute)
    {
        // Out-of-range input returns at once, leaving the flag, ShutdownTime and the stored value
        // exactly as they were.
        if (hour < 0 || hour > 23 || minute < 0 || minute > 59) { return; }
        ShutdownTimeSetted = true;
        ResetShutdownDateTime(hour, minute);
        // Saving after the in-memory update lets CheckAutoShutdownTime restore the same hour and
        // minute on the next start.
        PlayerRefUtils.SetShutdownTime(hour, minute);

    }
    /// <summary>
    /// 重置关机时间
    /// </summary>
    /// <param name="hour"></param>
    /// <param name="minute"></param>
    private void ResetShutdownDateTime(int hour, int minute)
    {
        DateTime now = System.DateTime.Now;
        // Builds today's date at the requested hour and minute with seconds at zero.
        DateTime shutdown = new System.DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
        // Example: with a setting of 22:30, a call at 21:00 gives today 22:30, while a call at
        // 23:10 gives tomorrow 22:30. Because the test is >=, a call in the very second of the
        // setting also moves to the next day.
        if (now.Ticks >= shutdown.Ticks)//现在时间已经过了关机时间了// 需要到明天进行关机处理
        {
            shutdown = shutdown.AddDays(1.0);
        }
        ShutdownTime = shutdown;
    }

    #endregion



    #region  获取游戏ID
    /// <summary> 游戏信息 </summary>
    public HashSet<int> InvalidGames { get; private set; }
    /// <summary>
    /// 删除游戏
    /// </summary>
    /// <param name="deleteIds"></param>
    public void DeleteGames(List<int> deleteIds)
    {
        // An empty list returns before storage is read, so InvalidGames keeps its earlier value;
        // this method is the only place that assigns it.
        if (deleteIds.Count == 0) { return; }
        // Merges the stored invalid IDs with the new ones through a HashSet, which removes
        // duplicates, and skips IDs of zero or below. Example: stored [3,5] plus [5,0,7] gives
        // {3,5,7}.
        var ids = PlayerRefUtils.GetInvalidGames();
        var invalidGames = new HashSet<int>();
        ids.AddRange(deleteIds);
        foreach (var value in ids)
        {
            if (value > 0) { invalidGames.Add(value); }
        }
        InvalidGames = invalidGames;
        PlayerRefUtils.SetInvalidGames(invalidGames);
        // The merged set goes to memory, then to storage, then to CheckUpdate, and only after that
        // is DELETE_GAME raised, so listeners see the final set.
        CheckUpdate.Instance.DeleteGames(invalidGames);
        UpdateModel(EventName.DELETE_GAME);
    }
    /// <summary>
    /// 隐藏游戏
    /// </summary>
    /// <param name="gameIds"></param>
    public void HideGames(List<int> gameIds)
    {
        // A null incoming or stored list counts as empty, so clearing hidden games compares two
        // empty lists and returns without saving.
        var ids = PlayerRefUtils.GetHideGames();
        if (gameIds == null) { gameIds = new List<int>(); }
        if (ids == null) { ids = new List<int>(); }
        // Lists count as the same only when they match position by position. Example: stored [1,2]
        // against [2,1] is treated as a change, so it is saved again and HIDE_GAME is raised.
        if (gameIds.Count == ids.Count)
        {
            Boolean unchanged = true;
            for (int i = 0; i < gameIds.Count; i++)
            {
                if (gameIds[i] != ids[i]) { unchanged = false; break; }

            }
            if (unchanged) { return; }
        }
        PlayerRefUtils.SetHideGames(gameIds);
        UpdateModel(EventName.HIDE_GAME);
    }
    #endregion 


    #region 游戏状态
    /// <summary>
    /// 是否开始
    /// </summary>
    public bool IsStarted { get; private set; }
    /// <summary>
    /// 是否结束
    /// </summary>
    public bool IsEnded { get; private set; }
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void Start()
    {
        // A nonzero gameStartTime is what makes RemainsTime count down and DuringTime count up.
        IsStarted = true;
        gameStartTime = Time.time;
        UpdateModel(EventName.GAME_START);
    }
    /// <summary>
    /// 播放信息初始化
    /// </summary>
    public void Init()
    {
        // Zero in gameStartTime marks "not started" for RemainsTime and DuringTime. The score
        // field is written directly, so no score event is raised here.
        IsStarted = false;
        IsEnded = false;
        score = 0;
        gameStartTime = 0;
    }


    /// <summary>
    /// 游戏结束
    /// </summary>
    public void End()
    {
        IsEnded = true;
        // Auto play is turned off first, so listeners get GAME_AUTO_UPDATE before GAME_OVER.
        if (this.Auto)
        {
            Auto = false;
        }
        UpdateModel(EventName.GAME_OVER);
    }
    /// <summary>
    /// 游戏重置
    /// </summary>
    public void Reset()
    {
        // LoadGameScene returns without loading when CurrentGameIndex is already 0, so Reset only
        // loads scene 0 after another index has been recorded.
        LoadGameScene(0);
    }
    /// <summary>
    /// 玩游戏得分
    /// </summary>
    public int Score
    {
        get
        {
            return score;
        }
        set
        {
            // A negative score is stored as 0, and GAME_SCORE_UPDATE is raised on every
            // assignment, even when the value is the same.
            if (value >= 0)
            {
                score = value;
            }
            else
            {
                score = 0;
            }
            UpdateModel(EventName.GAME_SCORE_UPDATE);
        }
    }
    /// <summary>
    /// 选择的游戏设置数据
    /// </summary>
    public lo.GameSetting SelectGameData { get; private set; }
    /// <summary>
    /// 选择游戏
    /// </summary>
    /// <param name="game"></param>
    public void SelectGame(lo.GameSetting game)
    {
        // A null game means the selection is cleared; GAME_SELECT is raised in both cases.
        SelectGameData = game;
        if (game != null)
        {
            Log.Instance.Info(string.Format("SelectGame id={0},name={1}", game.id, game.name));
        }
        else
        {
            Log.Instance.Info("Cancel SelectGame");
        }
        UpdateModel(EventName.GAME_SELECT);
    }

    /// <summary>
    /// 关闭游戏
    /// </summary>
    public void CloseGame()
    {
        UpdateModel(EventName.CLOSE_GAME);
    }
    #endregion

    #region 通用对象
    /// <summary>
    /// 支付宝微信支付URL
    /// </summary>
    public string PayUrl
    {
        get
        {
            return payUrl;
        }
        set
        {
            // The raw URL is stored before parsing, so the getter returns it even when no device
            // name is found in it.
            payUrl = value;
            // The pattern matches "device_name=", then an optional single digit, then letters
            // (group 1), then digits (group 2). Example: "device_name=ZX12345" gives the prefix
            // "ZX", the digits "12345" and the DeviceId "ZX12345".
            Match match = DeviceReg.Match(value);
            if (match.Success)
            {
                var id = match.Groups[1].Value.ToUpper();
                var deviceId = match.Groups[0].Value;
                // DeviceId is everything after '=' in the whole match, so it keeps the optional
                // leading digit and the original letter case, while id is uppercased.
                this.DeviceId = deviceId.Substring(deviceId.IndexOf("=") + 1);
                // Both conditions must hold: an accepted prefix and at least five trailing digits.
                // Example: "device_name=4GC123" gives the DeviceId "4GC123", which passes the
                // "4GC" prefix test but has only three digits, so it is not valid here.
                this.IsDeviceValid = (id == "ZX" || id == "YM" || id == "XP" || DeviceId.StartsWith("4GC")) && match.Groups[2].Length >= 5;
                PlayerRefUtils.DeviceId = DeviceId;
            }
            else
            {
                // When nothing matches, DeviceId and IsDeviceValid keep their values from the
                // previous assignment.
                Log.Instance.Info("未解析到维码器编号:" + value);
            }
            // A device that fails the pattern check still counts as valid if the local device
            // settings hold an entry for its ID.
            if (!IsDeviceValid && !string.IsNullOrEmpty(DeviceId))
            {
                var data = LocalDataUtil.GetDeviceSettingById(DeviceId);
                IsDeviceValid = data != null;
            }
            // DEVICE_ID_UPDATE is raised whether or not parsing succeeded.
            UpdateModel(EventName.DEVICE_ID_UPDATE);
        }

    }
    /// <summary>
    /// 机台编号
    /// </summary>
    /// <value></value>
    public String DeviceId { get; private set; }
    /// <summary>
    /// 机台是否显示
    /// </summary>
    /// <value></value>
    public Boolean IsDeviceValid { get; private set; }

    /// <summary>
    /// 扫码URL
    /// </summary>
    public string QRCodeUrl
    {
        get
        {
            return qrCodeUrl;
        }
        set
        {
            qrCodeUrl = value;
            UpdateModel(EventName.QRCODE_URL_UPDATE);
        }
    }

    /// <summary>
    /// 网络连接
    /// </summary>
    public bool Online
    {
        get
        {
            return online;
        }
        set
        {
            // Only a real change is stored and announced, so repeated reports of the same state
            // raise no events.
            if (online == value)
            {
                return;
            }
            online = value;
            UpdateModel(EventName.QRCODE_ONLINE_STATE_UPDATE);
        }
    }
    /// <summary>
    /// 本次充值的币余额
    /// </summary>
    public int PayValue { get; set; }
    /// <summary>
    /// 退出登录的时长
    /// </summary>
    public float UserLogoutDuration
    {
        get
        {
            // Zero means no logout has been recorded, so the duration is 0 until the first logout.
            if (userLogoutTime > 0)
            {
                return Time.time - userLogoutTime;
            }
            return 0;
        }
    }

    /// <summary>
    /// 用户信息
    /// </summary>
    public UserInfo User
    {
        get
        {
            return user;
        }
        set
        {
            // Pending waiting cost is dropped on logout or when a different openid arrives;
            // setting the same user again keeps the amount accumulated so far.
            if (value == null)
            {
                WaitingCostTime = 0;
            }
            else if (user != null && user.openid != value.openid)
            {
                WaitingCostTime = 0;
            }
            // A newly arrived or different user turns the renew help display back on; re-setting
            // the same user leaves it alone.
            if (value != null)//首次进入或者第二次进入
            {
                if (user == null || user.openid != value.openid)
                {
                    RenewHelpDisplayEnable = true;
                }
            }
            // For a new or changed user, the logout countdown starts now if they have no saved
            // time and is cleared otherwise. Their saved-game list is then emptied and requested
            // again for their openid.
            if (value != null)//首次进入或者第二次进入
            {
                if (user == null || user.openid != value.openid)
                {
                    if (value.saveTime == 0)
                    {
                        UserLogoutCountdownStartTime = Time.time;
                    }
                    else
                    {
                        UserLogoutCountdownStartTime = 0;
                    }
                    GameModel.getInstance().ClearSaveGames();
                    HttpRequest.Instance.RequestGetUserSaveGames(value.openid);
                }
            }
            else
            {
                // On null, the countdown is cleared, and the logout time is recorded only if
                // someone was logged in.
                UserLogoutCountdownStartTime = 0;
                if (user != null)
                {
                    userLogoutTime = Time.time;
                    GameModel.getInstance().ClearSaveGames();
                }
            }
            user = value;
            // The idle timer is cleared when the user has time left and set to now in every other
            // case, including null; UserLoginTimeoutCheckable also requires a user, so the null
            // case never fires.
            if (value != null && value.saveTime > 0)
            {
                UserTimelessStartTime = 0;
            }
            else
            {
                UserTimelessStartTime = Time.time;
            }
            UpdateModel(EventName.USER_INFO_UPDATE);
            // SaveTime subtracts WaitingCostTime from the new user's time, so the switch opens
            // only when the computed remainder is positive; this setter never closes it.
            if (SaveTime > 0) { ChargeSerialPort.Instance.OpenSwitch(); }

        }
    }
    /// <summary>
    /// 用户添加游戏时间
    /// </summary>
    /// <param name="data"></param>
    public void DoAddTime(BuyTimeRespondData data)
    {
        // A purchase is ignored and logged when no one is logged in or when its openId belongs to
        // a different player.
        if (user == null)
        {
            Log.Instance.Info("玩家已退出登录,忽略购买时间处理");
            return;
        }
        if (user.openid != data.openId)
        {
            Log.Instance.Info(string.Format("玩家购买时间异常,当前登录玩家[{0},{1}],购买时间玩家[{2}]", user.nickname, user.openid, data.openId));
            return;
        }
        // The server's gameTime replaces saveTime rather than being added to it. Clearing both
        // timers stops the idle check and the logout countdown.
        user.saveTime = data.gameTime;
        // The chained assignment goes through the countdown setter, which raises USER_COST_TIME
        // only if the value actually changes.
        UserTimelessStartTime = UserLogoutCountdownStartTime = 0;
        RenewHelpDisplayEnable = true;
        UpdateModel(EventName.USER_ADD_TIME);
        if (data.gameTime > 0) { ChargeSerialPort.Instance.OpenSwitch(); }
        Log.Instance.Info(string.Format("玩家{0}购买时间成功,剩余时间{1}秒", user.nickname, data.gameTime));
    }

    /// <summary>
    /// 执行扣费
    /// </summary>
    public void DoCostTime(int remainsTime, int costTime)
    {
        if (user == null) { return; }
        // The same cost is taken from both the pending waiting cost and the stored time, each held
        // at zero or above.
        WaitingCostTime -= costTime;
        if (WaitingCostTime < 0)
        {
            WaitingCostTime = 0;
        }
        user.saveTime -= costTime;
        if (user.saveTime < 0)
        {
            user.saveTime = 0;
        }
        // If the locally reduced time differs from the server's remainsTime by at least 1, the
        // server value wins. Example: saveTime 100 with cost 5 gives 95; if remainsTime is 90,
        // saveTime becomes 90.
        if (Mathf.Abs(user.saveTime - remainsTime) >= 1)
        {
            user.saveTime = remainsTime;
        }
        // When the time reaches zero, the idle clock and the logout countdown both start now; the
        // switch is closed only after USER_COST_TIME has been raised.
        if (user.saveTime == 0)
        {
            UserTimelessStartTime = UserLogoutCountdownStartTime = Time.time;
        }
        UpdateModel(EventName.USER_COST_TIME);
        if (user.saveTime == 0)
        {
            ChargeSerialPort.Instance.CloseSwitch();
        }
    }

    /// <summary>
    /// 用户登录后超过一定时间没有玩游戏的检测
    /// </summary>
    /// <value></value>
    public bool UserLoginTimeoutCheckable
    {
        get
        {
            // Reading this has a side effect: a true result resets the start to now, so it fires
            // at most once every 30 seconds. Example: start 100 gives true at 131 and sets the
            // start to 131; a read at 140 gives false.
            if (user != null && SaveTime == 0 && UserTimelessStartTime > 0 && Time.time - UserTimelessStartTime > 30)
            {
                UserTimelessStartTime = Time.time;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// 用户退出登录返回初始状态检测
    /// </summary>
    /// <value></value>
    public float UserLogoutCountdownStartTime
    {
        get
        {
            return userLogoutCountownStartTime;

        }
        private set
        {
            // Equal values raise nothing. Because the setter is private, only this class moves the
            // countdown.
            if (userLogoutCountownStartTime == value) return;
            userLogoutCountownStartTime = value;
            UpdateModel(EventName.USER_COST_TIME);

        }
    }
    /// <summary>
    /// 退出登录
    /// </summary>
    public void Logout()
    {
        // USER_LOGOUT_BEFORE is raised while the user is still set, so listeners can still read
        // them.
        UpdateModel(EventName.USER_LOGOUT_BEFORE);
        if (user != null)
        {
            GameModel.getInstance().ClearSaveGames();
        }
        // The field is cleared directly, which bypasses the User setter: there is no
        // USER_INFO_UPDATE and no save-list request, so the timers are reset by hand below.
        user = null;
        userLogoutTime = Time.time;
        WaitingCostTime = 0;
        RequestUpdateCostTime = 0;
        // Zero here switches off UserLoginTimeoutCheckable until a new user sets the timer again.
        UserTimelessStartTime = 0f;
        UserLogoutCountdownStartTime = 0f;
        UpdateModel(EventName.USER_LOGOUT);
        ChargeSerialPort.Instance.CloseSwitch();
    }

    /// <summary>
    /// 剩余的游戏存档时间
    /// </summary>
    public int SaveTime
    {
        get
        {
            if (user != null)
            {
                // The remaining time is the stored time minus the pending waiting cost, rounded up
                // and held at zero or above. Example: 100 − 2.3 = 97.7, which gives 98.
                return Mathf.Max(0, Mathf.CeilToInt(user.saveTime - WaitingCostTime));
            }
            return 0;
        }
    }
    /// <summary>
    /// 游戏求助模式
    /// </summary>
    public GameHelpMode HelpMode
    {
        get
        {
            return helpMode;
        }
        set
        {
            // Only a change is stored and announced.
            if (helpMode == value)
            {
                return;
            }
            helpMode = value;
            UpdateModel(EventName.HELP_MODE_UPDATE);
        }
    }
    /// <summary>
    /// 游戏续玩帮助的显示更新
    /// </summary>
    public bool RenewHelpDisplayEnable
    {
        get
        {
            return renewHelpDisplayEnable;
        }
        set
        {
            // Only a change is stored and announced; several callers set this to true, so repeats
            // stay quiet.
            if (renewHelpDisplayEnable == value) {
                return;
            }
            renewHelpDisplayEnable = value;
            UpdateModel(EventName.RENEW_STATE_UPDATE);
        }
    }

    /// <summary>
    /// 用户头像
    /// </summary>
    public Texture2D HeadTexture
    {
        get
        {
            return headTexture;
        }
        set
        {
            // USER_HEAD_LOADED is raised on every assignment, including null.
            headTexture = value;
            UpdateModel(EventName.USER_HEAD_LOADED);
        }
    }

    #endregion

    #region 座位状态


    /// <summary>
    /// 座位状态是否忙碌
    /// </summary>
    public bool SeatBusy
    {
        get
        {
            return seatBusy;
        }
        private set
        {
            seatBusy = value;
        }
    }
    /// <summary>
    /// 座位忙闲状态对应的时长
    /// </summary>
    public float SeatStateKeepDuration
    {
        get
        {
            // Zero means no seat change or clear has happened yet, so the duration reads 0.
            if (SeatBusyStartTime > 0)
            {
                return Time.time - SeatBusyStartTime;
            }
            return 0;
        }
    }
    /// <summary>
    /// 清空座位忙闲状态对应的时长
    /// </summary>
    public void ClearSeatStateKeepDuration()
    {
        // Restarts the duration from now without changing the busy state or raising an event.
        SeatBusyStartTime = Time.time;
    }
    /// <summary>
    /// 更新座位状态
    /// </summary>
    /// <param name="state">true为有人使用,false为空闲</param>
    public void UpdateSeatState(int index, bool state)
    {
        // Each seat index keeps its own flag, and the seats count as busy when any flag is true.
        // Example: {0:true, 1:false} is busy; setting 0 to false makes every flag false, so the
        // seats turn idle.
        SeatStateDict[index] = state;
        Boolean busy = false;
        foreach (Boolean value in SeatStateDict.Values)
        {
            if (value) { busy = true; break; }
        }
        // The timestamp and SEAT_STATE_UPDATE change only when the combined state flips, so
        // repeated reports of the same state keep the duration running.
        if (SeatBusy != busy)
        {
            SeatBusy = busy;
            SeatBusyStartTime = Time.time;
            UpdateModel(EventName.SEAT_STATE_UPDATE);
        }
    }

    #endregion
    #region 游戏时长


    /// <summary>
    /// 游戏时间
    /// </summary>
    private float gameStartTime = 0f;

    /// <summary>
    /// 总的游戏时间
    /// </summary>
    public float TotalTime
    {
        get
        {
            // Reads RoundDuration from the cached play config each time; its default is 60
            // seconds.
            return ReadPlayConfig().RoundDuration;
        }
    }
    /// <summary>
    /// 剩余游戏时间
    /// </summary>
    public float RemainsTime
    {
        get
        {
            if (gameStartTime == 0)
            {
                return TotalTime;
            }
            // Example: with a total of 60, a start at 10 and now at 35.4, this gives 60 − 25.4 =
            // 34.6, which rounds to 35 and never goes below 0.
            return Mathf.Max(0, Mathf.Round(TotalTime - (Time.time - gameStartTime)));
        }
    }
    /// <summary>
    /// 玩游戏的持续时间
    /// </summary>
    public float DuringTime
    {
        get
        {
            if (gameStartTime == 0)
            {
                return 0;
            }
            // Elapsed seconds since Start, rounded; this is 0 after Init.
            return Mathf.Round(Time.time - gameStartTime);
        }
    }
    #endregion

    #region 游戏
    /// <summary>
    /// 游戏自动玩
    /// </summary>
    private bool auto;
    /// <summary>
    /// 游戏自动玩
    /// </summary>
    public bool Auto {
        get {
            return auto;
        }
        set {
            // Only a change is stored and announced.
            if (auto == value) return;
            auto = value;
            UpdateModel(EventName.GAME_AUTO_UPDATE);
        }
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    public void GameOver()
    {
        // Only raises GAME_OVER; unlike End, it neither sets IsEnded nor turns Auto off.
        UpdateModel(EventName.GAME_OVER);
    }
    /// <summary>
    /// 游戏fail
    /// </summary>
    public void GameFail()
    {
        UpdateModel(EventName.GAME_FAIL);
    }
    /// <summary>
    /// 游戏结算
    /// </summary>
    public void GameResult()
    {
        UpdateModel(EventName.GAME_RESULT);
    }
    /// <summary>
    /// 游戏退出
    /// </summary>
    public void GameQuit()
    {
        UpdateModel(EventName.GAME_TEST_QUIT);
    }
    /// <summary>
    /// 游戏玩的局数
    /// </summary>
    public int GameCount { get; set; }
    /// <summary>
    /// 游戏场景的序号
    /// </summary>
    public int CurrentGameIndex { get; private set; }
    /// <summary>
    /// 载入指定索引的场景
    /// </summary>
    /// <param name="sceneIndex"></param>
    public void LoadGameScene(int sceneIndex = 0)
    {
        // A request for the index already recorded does nothing. The index is recorded before the
        // load starts.
        if (CurrentGameIndex == sceneIndex) { return; }
        CurrentGameIndex = sceneIndex;
        SceneManager.LoadScene(sceneIndex);
    }

    /// <summary>
    /// 证书验证通过
    /// </summary>
    /// <value></value>
    public bool IsLicenseVerify { get; private set; }
    /// <summary>
    /// 更新证书
    /// </summary>
    public void LicenseVerify()
    {
        IsLicenseVerify = true;
        UpdateModel(EventName.GAME_LICENSE_VIRIFY);
    }

    /// <summary>
    /// 游戏自动轮询的次数
    /// </summary>
    private int LoopGameIndex = 0;
    /// <summary>
    /// 轮询游戏场景
    /// </summary>
    private void AutoLoopGame()
    {
        // Each call reads AutoLoopGameIndex, which moves the rotation one step forward.
        SceneManager.LoadScene(AutoLoopGameIndex);
    }
    /// <summary>
    /// 游戏自动轮询顺序
    /// </summary>
    int[] LoopGameOrders = new int[]{1,2,3};


    /// <summary>
    /// Every read advances the rotation through LoopGameOrders. Example: reads give 1, 2, 3, and on
    /// the fourth read the counter reaches 4, which is past the length of 3, so it wraps to 1 and
    /// returns 1 again.
    /// </summary>
    public int AutoLoopGameIndex
    {
        get
        {
            LoopGameIndex++;
            if (LoopGameIndex > LoopGameOrders.Length) { LoopGameIndex = 1; }
            return LoopGameOrders[LoopGameIndex - 1];
        }
    }


    /// <summary>
    /// One recorded tap: where it happened on screen and at which Time.time.
    /// </summary>
    internal class ClickOnce
    {
        public Vector3 screenPosition;
        public float clickTime;
    };
    /// <summary>
    /// Recent taps, oldest first, used by CheckClosingClick.
    /// </summary>
    List<ClickOnce> latestClickList = new List<ClickOnce>();
    /// <summary>
    /// Returns true when a tap still inside the window of duration seconds lies closer than
    /// distance; in that case the current tap is not recorded. Otherwise the current tap is stored
    /// and false is returned. Example: a tap at (0,0) at t=10 followed by one at (50,0) at t=10.5
    /// gives true.
    /// </summary>
    public bool CheckClosingClick(Vector3 screenPosition, float distance = 100, float duration = 1)
    {
        if (latestClickList.Count > 0)
        {
            // With more than 20 entries, the ten oldest are dropped before the scan, which keeps
            // the list small.
            if (latestClickList.Count > 20)
            {
                latestClickList.RemoveRange(0, 10);
            }
            for (int i = 0; i < latestClickList.Count; i++)
            {
                var latest = latestClickList[i];
                // Expired entries, or entries with clickTime 0, are removed during the scan; the
                // i-- step keeps the next entry from being skipped.
                if (latest.clickTime > 0 && Time.time - latest.clickTime < duration)
                {
                    if (Vector3.Distance(latest.screenPosition, screenPosition) < distance)
                    {
                        return true;
                    }
                }
                else
                {
                    latestClickList.RemoveAt(i);
                    i--;
                }
            }
        }
        ClickOnce click = new ClickOnce
        {
            clickTime = Time.time,
            screenPosition = screenPosition
        };
        latestClickList.Add(click);
        return false;
    }
    /// <summary>
    /// 计算检测不会避开目标位置
    /// </summary>
    /// <returns></returns>
    public Vector3 RandomPositionDonotClosing<T>(Rect targetRect, Rect maxRect, List<T> exist = null)
    {
        // Picks random local offsets around the centre of maxRect that keep targetRect inside it,
        // and rejects any offset that overlaps an item of exist by less than the current width and
        // height.
        Vector3 value = new Vector3();
        float width = targetRect.width;
        float height = targetRect.height;
        int count = 0;
        if (exist != null)
        {
            count = exist.Count;
        }
        int tryCount = 0;
        bool checkExist = true;
        while (true)
        {
            // Example: maxRect width 800 and target width 100 give an x anywhere in [−350, 350].
            value.x = (maxRect.width - targetRect.width) / 2 * UnityEngine.Random.Range(-1.0f, 1.0f);
            value.y = (maxRect.height - targetRect.height) / 2 * UnityEngine.Random.Range(-1.0f, 1.0f);
            checkExist = true;
            for (int i = 0; i < count; i++)
            {
                // Each item of exist is treated as a Component, and its transform's localPosition
                // is compared with the candidate.
                var component = exist[i] as Component;
                if (Mathf.Abs(component.transform.localPosition.x - value.x) < width &&
                    Mathf.Abs(component.transform.localPosition.y - value.y) < height)
                {
                    checkExist = false;
                    break;
                }
            }
            if (checkExist)
            {
                break;
            }
            tryCount++;
            // After 20 rejected tries, the overlap box shrinks by a factor of 1.5 so a crowded
            // area can still accept a position. Example: a width of 120 becomes 80, then 53.3.
            if (tryCount >= 20)
            {
                tryCount = 0;
                width = (float)(width / 1.5);
                height = (float)(height / 1.5);
            }
        }
        return value;
    }
    #endregion


    #region 充币
    /// <summary>
    /// 1号投币机的投币个数 
    /// </summary>
    public int LeftCoin { get; private set; }
    /// <summary>
    /// 2号投币机的投币个数 
    /// </summary>
    public int RightCoin { get; private set; }

    public int NeedCoin
    {
        get
        {
            // The number of coins one round needs comes from the cached PlayConfig; its default is
            // 1.
            return GameConfig.PayCoin;
        }
    }
    /// <summary>
    /// 投币操作
    /// </summary>
    /// <param name="coinIndex"></param>
    /// <param name="count"></param>
    public void PayCoin(int coinIndex, int count)
    {
        // Index 0 adds to the left coin counter and any other index adds to the right one; counts
        // are added as given, with no limit.
        if (coinIndex == 0)
        {
            LeftCoin += count;
            UpdateModel(EventName.LEFT_PAY_COIN);
        }
        else
        {
            RightCoin += count;
            UpdateModel(EventName.Right_PAY_COIN);
        }
    }

    #endregion
    /// <summary>
    /// 读取游戏设置
    /// </summary>
    /// <returns></returns>
    public GameRoundSetting ReadGameSettingConfig()
    {
        // A missing file or a read error gives a new GameRoundSetting with the defaults of 120 and
        // 10; errors are shown as an on-screen tip.
        FileInfo myFile = new FileInfo(Config.GAME_SETTING_PATH);
        try
        {
            if (myFile.Exists)
            {
                using JsonTextReader reader = new JsonTextReader(File.OpenText(Config.GAME_SETTING_PATH));
                JsonSerializer serializer = new JsonSerializer();
                GameRoundSetting game = serializer.Deserialize<GameRoundSetting>(reader);
                reader.Close();
                reader.Close();
                return game;
            }
        }
        catch (Exception e)
        {
            AndroidInterface.ShowTip("读取出错:" + e.Message);
        }
        return new GameRoundSetting();
    }

    /// <summary>
    /// 保存游戏设置
    /// </summary>
    /// <param name="data"></param>
    public void SaveGameSettingConfig(GameRoundSetting data)
    {
        FileInfo myFile = new FileInfo(Config.GAME_SETTING_PATH);
        if (!myFile.Directory.Exists)
        {
            myFile.Directory.Create();
        }
        try
        {
            //写出JSON数据
            StreamWriter sw = myFile.CreateText();
            // The JSON is written through the StreamWriter and followed by a newline; an existing
            // file is overwritten.
            JsonTextWriter writer = new JsonTextWriter(sw);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, data);
            sw.WriteLine();
            sw.Close();
            sw.Dispose();
            writer.Close();
        }
        catch (Exception e)
        {
            AndroidInterface.ShowTip("保存出错:" + e.Message);
        }
    }
    /// <summary>
    /// 设置游戏获取的设置调整值
    /// </summary>
    /// <value></value>
    public GameRoundSetting GameSettingAdjustValue { get; private set; }

    /// <summary>
    /// 游戏设置调整的值更新
    /// </summary>
    /// <param name="data"></param>
    public void GameSettingAdjustUpdate(GameRoundSetting data)
    {
        // Kept in memory only and never written to the settings file.
        GameSettingAdjustValue = data;
        UpdateModel(EventName.GAME_SETTING_ADJUST_UPDATE);
    }
    #region 纵向横向模式游戏玩法设置

    /// <summary>
    /// 玩法配置
    /// </summary>
    PlayConfig GameConfig;

    /// <summary>
    /// 游戏玩法配置
    /// </summary>
    /// <returns></returns>
    public PlayConfig ReadPlayConfig()
    {
        // After the first read, the same object is returned every time, so changes made to it are
        // shared by every caller until SavePlayConfig writes them out.
        if (GameConfig != null)
        {
            return GameConfig;
        }
        FileInfo myFile = new FileInfo(Config.PLAY_CONFIG_PATH);
        try
        {
            if (myFile.Exists)
            {
                using JsonTextReader reader = new JsonTextReader(File.OpenText(Config.PLAY_CONFIG_PATH));
                JsonSerializer serializer = new JsonSerializer();
                GameConfig = serializer.Deserialize<PlayConfig>(reader);
                reader.Close();
                reader.Close();
                return GameConfig;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message + "\n" + e.StackTrace);
        }

        // When the file is missing or cannot be read, defaults are cached in memory but not
        // written to disk.
        GameConfig = new PlayConfig();
        return GameConfig;
    }

    /// <summary>
    /// 保存玩法设置
    /// </summary>
    public void SavePlayConfig()
    {
        // Nothing is written before ReadPlayConfig has filled the cache; callers change the object
        // it returned and then call this method.
        if (GameConfig == null)
        {
            return;
        }
        FileInfo myFile = new FileInfo(Config.PLAY_CONFIG_PATH);
        if (!myFile.Directory.Exists)
        {
            myFile.Directory.Create();
        }
        try
        {
            //写出JSON数据
            StreamWriter sw = File.CreateText(Config.PLAY_CONFIG_PATH);
            JsonTextWriter writer = new JsonTextWriter(sw);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, GameConfig);
            sw.WriteLine();
            sw.Close();
            sw.Dispose();
            writer.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message);
        }
    }

    #endregion



    #region 设置串口


    /// <summary>
    /// 端口配置
    /// </summary>
    PortConfig PortConfig;

    /// <summary>
    /// 内部配置
    /// </summary>
    /// <returns></returns>
    public PortConfig ReadSerialPortConfig()
    {
        if (this.PortConfig != null)
        {
            return this.PortConfig;
        }
        // 读取当前文件路径
        var fileName = Config.PORT_CONFIG_JSON_FILE_NAME;
        // The file lives next to the running executable and not in a Unity data folder.
        var targetFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        fileName = Path.Combine(targetFilePath, fileName);

        try
        {
            if (File.Exists(fileName))
            {
                using JsonTextReader reader = new JsonTextReader(File.OpenText(fileName));
                JsonSerializer serializer = new JsonSerializer();
                PortConfig = serializer.Deserialize<PortConfig>(reader);
                reader.Close();
                reader.Close();
                return this.PortConfig;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message + "\n" + e.StackTrace);
        }

        // When the file is missing or cannot be read, the defaults are cached and also written
        // out, so a file exists on the next start.
        this.PortConfig = new PortConfig();
        SavePortConfig(this.PortConfig);
        return this.PortConfig;
    }

    /// <summary>
    /// 保存端口配置
    /// </summary>
    /// <param name="data"></param>
    public void SavePortConfig(PortConfig data)
    {
        // Builds the same path as ReadSerialPortConfig: the config file name placed next to the
        // running executable.
        String path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), Config.PORT_CONFIG_JSON_FILE_NAME);

        FileInfo myFile = new FileInfo(path);
        if (!myFile.Directory.Exists)
        {
            myFile.Directory.Create();
        }
        try
        {
            //写出JSON数据
            StreamWriter sw = File.CreateText(path);
            JsonTextWriter writer = new JsonTextWriter(sw);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, data);
            sw.WriteLine();
            sw.Close();
            sw.Dispose();
            writer.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message);
        }
    }
    #endregion

    #region LOGO纹理

    Texture2D LogoTexture;

    /// <summary>
    ///  读取设置的纹理
    /// </summary>
    /// <returns></returns>
    public Texture2D ReadLogoTexture()
    {
        // A loaded texture is reused; when the file is missing or loading fails, the method
        // returns null, the cache stays empty, and the next call tries again.
        if (LogoTexture != null)
        {
            return LogoTexture;
        }
        // Logo
        String fileName = "Logo.png";
        var targetFilePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        fileName = Path.Combine(targetFilePath, fileName);

        if (File.Exists(fileName))
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                fs.Seek(0, SeekOrigin.Begin);
                byte[] fileByte = new byte[fs.Length];
                fs.Read(fileByte, 0, fileByte.Length);
                fs.Close();
                fs.Dispose();
                // The starting 1024×1024 size is replaced when LoadImage loads the file, which
                // resizes the texture to the image's own dimensions.
                Texture2D texture2d = new Texture2D(1024, 1024);
                texture2d.LoadImage(fileByte);
                LogoTexture = texture2d;
                return LogoTexture;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log(e.Message + "\n" + e.StackTrace);
            }
        }
        return null;
    }

    #endregion
}


/// <summary>
/// 游戏设置信息
/// </summary>
public class GameRoundSetting
{

    /// <summary>
    /// 游戏持续时间
    /// </summary>
    public float GameDuration = 120f;

    /// <summary>
    /// 游戏结果时间
    /// </summary>
    public float ResultDuration = 10f;

};

/// <summary>
/// 玩法配置
/// </summary>
public class PlayConfig
{
    /// <summary>
    /// 每局单次消耗投币数量
    /// </summary>
    public int PayCoin = 1;

    /// <summary>
    /// 语言类型
    /// 0 中文 1英文
    /// </summary>
    public int Lang = 0;

    /// <summary>
    /// 奖励类型,0票奖 1礼品
    /// </summary>
    public int RewardType = 0;


    /// <summary>
    /// 胜利获奖的数量
    /// </summary>
    public int TicketWinner = 1;

    /// <summary>
    /// 失败获奖的数量
    /// </summary>
    public int TicketLoser = 1;

    /// <summary>
    /// 胜利
    /// </summary>
    public int GiftWinner = 1;
    /// <summary>
    /// 失败
    /// </summary>
    public int GiftLoser = 1;

    /// <summary>
    /// 游戏局数
    /// </summary>
    public int Round = 3;


    /// <summary>
    /// 一局持续时间
    /// </summary>
    public int RoundDuration = 60;

    /// <summary>
    /// 倒计时
    /// </summary>
    public int GoCD = 3;

    /// <summary>
    /// 音乐音量
    /// </summary>
    public int VolumnBgm = 10;
    /// <summary>
    /// 音效音量
    /// </summary>
    public int VolumnSound = 10;

    /// <summary>
    /// 1投币统计
    /// </summary>
    public int CurrentPayCoin1 = 0;
    /// <summary>
    /// 1票统计
    /// </summary>
    public int CurrentTicket1 = 0;
    /// <summary>
    /// 1礼品统计
    /// </summary>
    public int CurrentGift1 = 0;
    /// <summary>
    /// 2投币统计
    /// </summary>
    public int CurrentPayCoin2 = 0;
    /// <summary>
    /// 2票统计
    /// </summary>
    public int CurrentTicket2 = 0;
    /// <summary>
    /// 2礼品统计
    /// </summary>
    public int CurrentGift2 = 0;

    /// <summary>
    /// 总投币统计
    /// </summary>
    public int TotalPayCoin = 0;
    /// <summary>
    /// 总票统计
    /// </summary>
    public int TotalTicket = 0;
    /// <summary>
    /// 总礼品统计
    /// </summary>
    public int TotalGift = 0;
}


/// <summary>
/// 端口设置
/// </summary>
public class PortConfig
{
    /// <summary>
    /// 扫码枪端口号
    /// </summary>
    /// <value></value>
    public int Port = 1;

    /// <summary>
    /// 开启充值端口号
    /// </summary>
    /// <value></value>
    public int ChargePort;

    /// <summary>
    /// Logo文件名
    /// </summary>
    public string Logo = "";

    /// <summary>
    /// 游戏资源文件名
    /// </summary>
    /// <returns></returns>
    public string GameRes = "";

    /// <summary>
    /// 打印日志
    /// </summary>
    /// <value></value>
    public int Log  =0;

   

};

/// <summary>
/// 游戏模块
/// </summary>
public class GameModel : ModelBase
{
    /// <summary>
    /// 游戏模块的实例
    /// </summary>
    private static GameModel instance;

    /// <summary>
    /// 存档文件夹的基础名字
    /// </summary>
    public const string SAVE_GAME_BASE_FOLDER_NAME = "Game";
    /// <summary>
    /// 存档文件夹的二级目录名称
    /// </summary>
    private List<string> gameSaveSubFolderList;
    /// <summary>
    /// 默认一级文件夹名称
    /// </summary>
    private const string gameSaveDefaultSubFolderName = "-";
    /// <summary>
    /// 获取用户的游戏文件夹二级目录名称
    /// </summary>
    /// <returns></returns>
    public List<string> GameSaveSubFolderList
    {
        get
        {
            // Built once and then reused: "-", the digits 0–9, and each letter a–z followed by its
            // uppercase form, 63 entries in all.
            if (gameSaveSubFolderList != null) return gameSaveSubFolderList;
            string alphaChars = "abcdefghijklmnopqrstuvwxyz";
            List<string> list = new List<string>();
            list.Add(gameSaveDefaultSubFolderName);
            for (int i = 0; i <= 9; i++)
            {
                list.Add(i.ToString());
            }
            for (int i = 0; i < alphaChars.Length; i++)
            {
                list.Add(alphaChars[i].ToString());
                list.Add(alphaChars[i].ToString().ToUpper());
            }
            gameSaveSubFolderList = list;
            return gameSaveSubFolderList;
        }
    }
    /// <summary>
    /// 获取存档的二级文件夹名称
    /// </summary>
    /// <returns></returns>
    public string GetGameSaveSubFolderName(string openId)
    {
        // Picks the folder from the last character of openId. Example: "abcX" gives "X", while
        // "ab_" or an empty ID gives "-".
        if (string.IsNullOrEmpty(openId))
        {
            return gameSaveDefaultSubFolderName;
        }
        var tail = openId.Substring(openId.Length - 1);
        if (GameSaveSubFolderList.Contains(tail))
        {
            return tail;
        }
        return gameSaveDefaultSubFolderName;
    }


    /// <summary>
    /// 是否没有存档
    /// </summary>
    public bool SaveNothing
    {
        get;
        private set;
    }
    /// <summary>
    /// 当前的openId
    /// </summary>
    public string OpenId
    {
        get;
        private set;
    }
    /// <summary>
    /// 返回上次存游戏的列表
    /// </summary>
    public List<GameSaveName> SaveGameList
    {
        get;
        private set;
    }

    /// <summary>
    /// 更新用户的存储游戏名称列表
    /// </summary>
    /// <param name="openId"></param>
    /// <param name="list"></param>
    public void UpdateSaveGameList(string openId, List<GameSaveName> list)
    {
        OpenId = openId;
        SaveGameList = list;
        // An empty list marks that this user has no saves.
        SaveNothing = list.Count == 0;
        UpdateModel(EventName.GAME_SAVE_LIST_UPDATE);
    }
    /// <summary>
    /// 清空存储的记录
    /// </summary>
    public void ClearSaveGames()
    {
        // The existing list is cleared in place, so anyone holding a reference to it also sees it
        // empty.
        OpenId = null;
        SaveNothing = true;
        SaveGameList.Clear();
    }
    /// <summary>
    /// 获取存储的游戏信息
    /// </summary>
    /// <param name="gameId"></param>
    /// <returns></returns>
    public GameSaveName GetSaveGameName(int gameId)
    {
        // Returns the first entry with a matching gameId, or null if none matches.
        for (int i = 0; i < SaveGameList.Count; i++)
        {
            if (SaveGameList[i].gameId == gameId)
            {
                return SaveGameList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// 更新存储的游戏名称列表
    /// </summary>
    /// <param name="openId"></param>
    /// <param name="gameId"></param>
    /// <param name="saveName"></param>
    /// <param name="updateSaveNothing"></param>
    public void UpdateSaveGame(string openId, int gameId, string saveName, bool updateSaveNothing)
    {
        // Ignores updates for any openId other than the current one, so a save that arrives for a
        // previous user cannot enter this user's list.
        if (string.IsNullOrEmpty(OpenId) || openId != OpenId)
        {
            return;
        }
        if (updateSaveNothing)
        {
            SaveNothing = false;
        }
        // An existing entry for the game gets its name replaced; only a game not already in the
        // list gets a new entry.
        for (int i = 0; i < SaveGameList.Count; i++)
        {
            if (SaveGameList[i].gameId == gameId)
            {
                SaveGameList[i].saveName = saveName;
                return;
            }
        }
        // New entries are marked as loaded.
        SaveGameList.Add(new GameSaveName
        {
            openId = openId,
            gameId = gameId,
            saveName = saveName,
            loaded = true
        });
    }
    /// <summary>
    /// 获取游戏模块
    /// </summary>
    /// <returns></returns>
    public static GameModel getInstance()
    {
        if (instance == null)
        {
            instance = new GameModel();
        }
        return instance;
    }

    public GameModel()
    {
        // The list exists from construction, so lookups and ClearSaveGames work before the first
        // UpdateSaveGameList call.
        SaveGameList = new List<GameSaveName>();
    }
}
/// <summary>
/// 存储游戏列表
/// </summary>
public class GameSaveName
{
    /// <summary>
    /// 玩家ID
    /// </summary>
    public string openId;
    /// <summary>
    /// 游戏ID
    /// </summary>
    public int gameId;
    /// <summary>
    /// 存储的游戏名称
    /// </summary>
    public string saveName;
    /// <summary>
    /// 是否加载了此游戏,不在服务器列表页面加载游戏
    /// </summary>
    public bool loaded;
}
#region 送礼物


/// <summary>
/// 送礼物的用户信息
/// </summary>
public class FishGiftData
{
    /// <summary>
    /// 鱼的信息
    /// </summary>
    private proto.p_fish_info fish;

    /// <summary>
    /// 鱼Index
    /// </summary>
    public int fishIndex;

    /// <summary>
    /// 显示时间,计算得到
    /// </summary>
    public float displayTime;

    /// <summary>
    /// 送礼物的对象
    /// </summary>
    /// <returns></returns>
    public uint userId
    {
        get
        {
            // This property and the ones below read through to the wrapped fish info on every
            // call, so they always reflect its current fields.
            return fish.role_id;
        }
    }
    /// <summary>
    /// 送礼物的用户
    /// </summary>
    /// <returns></returns>
    public string userName
    {
        get
        {

            // Names longer than 8 characters are cut to 8 and "..." is added. Example:
            // "abcdefghij" becomes "abcdefgh...".
            if (fish.name.Length > 8)
            {
                return fish.name.Substring(0, 8) + "...";
            }
            else
            {
                return fish.name;
            }
        }
    }



    /// <summary>
    /// 送礼物给游戏的头像
    /// </summary>
    /// <returns></returns>
    public string userHeadUrl
    {
        get
        {
            return fish.icon;
        }
    }

    /// <summary>
    /// 鱼的id
    /// </summary>
    /// <returns></returns>
    public uint fishId
    {
        get
        {
            return fish.id;
        }
    }


    /// <summary>
    /// 鱼的剩余时间
    /// </summary>
    /// <returns></returns>
    public float remainsTime
    {
        get
        {
            return fish.time;
        }
    }

    /// <summary>
    /// 鱼的总时间
    /// </summary>
    /// <returns></returns>
    public float totalTime
    {
        get
        {
            return fish.all_time;
        }
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="value"></param>
    public FishGiftData(proto.p_fish_info value)
    {
        // Stores the given fish info, which the read-through properties then use.
        fish = value;
    }

    /// <summary>
    /// 点击次数
    /// </summary>
    public int hitTimes;

    /// <summary>
    /// 获取奖励的时间
    /// </summary>
    public float getTime;
    /// <summary>
    /// 允许点击的最大次数
    /// </summary>
    public int maxHitTimes = 1;
}

/// <summary>
/// 送礼物奖励
/// </summary>
public class FishGiftReward
{
    /// <summary>
    /// 送礼者
    /// </summary>
    /// <returns></returns>
    public string userName;
    /// <summary>
    /// 送礼者
    /// </summary>
    /// <returns></returns>
    public uint userId;
    /// <summary>
    /// 送礼者头像
    /// </summary>
    /// <returns></returns>
    public string userHeadUrl;
    /// <summary>
    /// 送礼物的缩略地址
    /// </summary>
    /// <returns></returns>
    public string giftThumbUrl;
    /// <summary>
    /// 礼物名称
    /// </summary>
    /// <returns></returns>
    public string giftName;
    /// <summary>
    /// 礼物编号
    /// </summary>
    /// <returns></returns>
    public uint giftId;
    /// <summary>
    /// 钻石奖励值
    /// </summary>
    /// <returns></returns>
    public uint diamond;
}
#endregion
/// <summary>
/// 存储数据
/// </summary>
public class StateObj
{
    public uint mid;
}
