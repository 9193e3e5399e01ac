/*
 * Runs a game-lobby screen. It lists games from local settings in a tabbed grid that the player
 * moves through with a gamepad, keyboard or mouse, and it launches the chosen game as a separate
 * process and watches that process. It also tracks the logged-in user's paid time and reports
 * usage to the server, closing the game when the time runs out. While a game runs, it shows help,
 * renewal or shutdown overlays by turning the lobby window transparent and topmost. State is
 * shared through the CommonModel singleton (user, SaveTime, SelectGameData) and the
 * GamePlaying/GameProcess pair. Awake loads data, Start builds tabs, list and selection, and a
 * repeating timer then drives the periodic checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using common;
using common.constant;
using DG.Tweening;
using lo;
using module.serialport;
using ui.game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Unity's event system calls OnPointerClick for clicks on this object's raycast targets. Model
/// messages listed in CareMessages arrive through UpdateData.
/// </summary>
public class UIGameCenter : ModelMessageCarer, IPointerClickHandler {
    /// <summary>
    /// 游戏详情
    /// </summary>
    public GameObject GameInfo;
    /// <summary>
    /// 游戏读取
    /// </summary>
    public GameObject GameLoading;
    /// <summary>
    /// 帮助信息
    /// </summary>
    public GameObject GameHelp;
    /// <summary>
    /// 关机提示界面
    /// </summary>
    public GameObject GameShutdown;
    /// <summary>
    /// 版本号显示
    /// </summary>
    public Text TextVersion;
    /// <summary>
    /// Shows CommonModel.UpdateText each time an AUTO_UPDATE_STATE message arrives.
    /// </summary>
    public Text TextStatus;
    /// <summary>
    /// Visible only while CommonModel.UserLogoutCountdownStartTime is nonzero. It shows the seconds
    /// left of a 175-second payment window.
    /// </summary>
    public Text TextLogoutCountdown;
    /// <summary>
    /// 离线中Tip,游戏启动线程检测到游戏卡死时（应该是联网检测不通），显示离线Tip
    /// </summary>
    public GameObject GoOffline;
    /// <summary>
    /// 设备ID
    /// </summary>
    public Text TextDeviceId;
    /// <summary>
    /// 测试增加时间，发版时应移除
    /// </summary>
    public Button BtnTestAddTime;
    public RawImage RawimageHead;
    public ScrollRect ScrollViewList;
    /// <summary>
    /// Item views placed in the scene. GameItems[0] also serves as the template that UpdateGameList
    /// clones when a tab holds more games than exist.
    /// </summary>
    public GameItem[] GameItems;
    public Text TextRemainsTime;
    public QRCodeGenerator QrCode;
    public GameObject GoPlayerInfo;
    public Text TextPlayerName;
    public GameObject GoLoginTip;

    //TAB
    public Toggle ToggleRecomment;
    public Toggle ToggleOther;

    /// <summary>
    /// Pool of item views. Entry i displays CurrentGames[i] for every i below the game count, and
    /// the rest are hidden, so a pool index doubles as a game index in OnPointerClick.
    /// </summary>
    private List<GameItem> GameList;
    /// <summary>
    /// Filled by InitGameTab in TabNames order, so a toggle's position equals its tab index and its
    /// parsed name.
    /// </summary>
    private List<Toggle> ToggleTabList = new List<Toggle>();
    //当前场景启动后的时间
    private float AwakeTime;
    //进程主窗口句柄
    private IntPtr CurrentWindow;
    /// <summary>
    /// Zero means no ticker is registered. AddTimer and RemoveTimer keep that meaning.
    /// </summary>
    private int timerId;
    /// <summary>
    /// Counted in calls to UpdateRemainsTime, not in seconds.
    /// </summary>
    private const int CHARGE_UPDATE_INTERVAL = 60;
    // 充电状态更新间隔计数
    private int ChargeUpdateInteral = 50;

    /// <summary>
    /// Every 5th call to UpdateRemainsTime checks whether the lobby window lost focus.
    /// </summary>
    private const int CHECK_ACTIVE_WINDOW_INTERVAL = 5;
    // 检测激活窗口间隔
    private int CheckActiveWindowInterval;
    /// <summary>
    /// Starts at 0, so a non-forced hint requested within the first three seconds of Time.time is
    /// skipped as well.
    /// </summary>
    private float HintSoundPlayTime = 0f;

    /// <summary>
    /// Index 0 is the recommended list. Every other index is cast directly to GameType in
    /// UpdateGameList, so this order must match that enum.
    /// </summary>
    private String[] TabNames =
        {
            "推荐游戏",
            "角色扮演",
            "体育竞技",
            "休闲娱乐",
            "驾驶竞技",
            "格斗游戏",
            "冒险解密",
            "恐怖游戏",
            "宝藏小馆"
        };
    /// <summary>
    /// Tab index currently shown; it also selects the data source in UpdateGameList.
    /// </summary>
    private int CurrentTabIndex = 0;

    /// <summary>
    /// Highlighted position within CurrentGames. UpdateGameSelected clamps it, and it becomes -1
    /// when the tab is empty.
    /// </summary>
    private int CurrentGameIndex = 0;
    private List<GameSetting> CurrentGames;

    /// <summary>
    /// Its constraintCount is used as the number of columns for scrolling and vertical moves.
    /// </summary>
    private GridLayoutGroup Layout;

    /// <summary>
    /// Last Time.time at which the window was pushed topmost; Update repeats this every 0.5 s.
    /// </summary>
    private float TopMostSetTime = 0f;
    /// <summary>
    /// Seconds with no user logged in; at 180 the idle video starts.
    /// </summary>
    private float IdleTime = 0f;
    /// <summary>
    /// Seconds a logged-in user with remaining time has not changed the selection; at 180 the
    /// session is saved and ended.
    /// </summary>
    private float UserIdleTime = 0f;
    private float HeartbeatTime = 0f;
    /// <summary>
    /// Remaining input cooldown in seconds, counted down in Update. CloseGame sets it to 0.5 so
    /// presses meant for the game do not leak into the lobby.
    /// </summary>
    private float CDTime;
    private float VolumnSetTime;

    /// <summary>
    /// Repeat delay in seconds between stick-driven moves on each axis.
    /// </summary>
    private readonly float MoveCD = 0.35f;
    /// <summary>
    /// Dead zone: axis values below this magnitude are ignored.
    /// </summary>
    private readonly float MoveDelta = 0.2f;
    private float horizontalMoveTime;
    private float verticalMoveTime;

    /// <summary>
    /// True from the moment OpenGame starts the process until CloseGame runs. Most timers, input
    /// handling and overlays branch on it.
    /// </summary>
    private bool GamePlaying = false;
    private Process GameProcess;

    /// <summary>
    /// Compared with setting.time in UpdateRemainsTime to hold back the renewal hint just after
    /// launch.
    /// </summary>
    private float GamePlayStartTime = 0;

    /// <summary>
    /// Set in OpenGame when the game id is a key below. It lets CheckGameProcess launch the
    /// key-press helper.
    /// </summary>
    private bool AutoKeyEnter = false;
    /// <summary>
    /// Only the keys are consulted, through ContainsKey in OpenGame.
    /// </summary>
    private Dictionary<int, string> AutoKeyWindowConfigurationName = new Dictionary<int, string>
    {
        {1109, "Old School Musical Configuration"},
        {1114, "Strikers Edge Configuration"}
    };

    /// <summary>
    /// Length in seconds of the current overlay. DisplayHelp rereads it every frame, so changing it
    /// extends or shortens an overlay that is already showing.
    /// </summary>
    private float HelpDisplayDuration;
    private float HelpDisplayStartTime;
    /// <summary>
    /// True while DisplayHelp is running. It stops a second coroutine from starting and lets
    /// callers only change mode and duration.
    /// </summary>
    private bool HelpDisplaying;
    private Coroutine HelpDisplayCoroutine;

    protected override void Awake() {
        base.Awake();
        // Time since this scene started; not read by the code below.
        AwakeTime = Time.time;
        GameList = new List<GameItem>(GameItems);
        Layout = ScrollViewList.content.GetComponent<GridLayoutGroup>();
        LocalDataUtil.Init();
        // The valid-game filter must be refreshed before Start builds the tabs and list from it.
        LocalDataUtil.GameSettingFilter.RefreshValidGames();
        UpdateUserInfo();
        // Passing the argument "test" on the command line shows the add-time button and wires it
        // to buy 120 units of time.
        if (Array.IndexOf(Environment.GetCommandLineArgs(), "test") > -1) {
            BtnTestAddTime.gameObject.SetActive(true);
            BtnTestAddTime.onClick.AddListener(OnClickTestAddTime);
        }
        CurrentWindow = ScreenHelper.GetProcessWindow(Application.productName);
        Log.Instance.Info("当前进程主窗口句柄：" + CurrentWindow);
        Log.Instance.Info("当前活动窗口句柄：" + ScreenHelper.GetActiveWindow());

        // No window was found by product name, so the window active at startup is taken as the
        // lobby window that UpdateRemainsTime later restores.
        if (CurrentWindow == IntPtr.Zero) {
            CurrentWindow = ScreenHelper.GetActiveWindow();
        }

        // After 3 seconds, closes the key-mapping window once. The 60-call check in
        // UpdateRemainsTime repeats this later.
        TimerUtils.getInstance().setCountdown(3, () => { AutoCloseJoyToKeyWindow(); }, null, 1);
    }

    private void OnClickTestAddTime() {
        HttpRequest.Instance.RequestBuyTime(120);
    }

    private void Start() {
        // Moves the test button 100 units up when HttpRequest runs in local-test mode.
        if (HttpRequest.LocalTest) {
            BtnTestAddTime.transform.localPosition += new Vector3(0f, 100f, 0f);
        }
        TextVersion.text = string.Format("v{0}", UpdateUtil.CurrentVersion);
        // UpdateGameList must run before UpdateGameSelected, because UpdateGameSelected reads
        // CurrentGames, which is null until UpdateGameList assigns it.
        InitGameTab();
        UpdateGameList();
        UpdateGameSelected();
        AddTimer();
    }

    private void AddTimer() {
        if (timerId == 0) {
            // A countdown of float.MaxValue acts as an endless ticker that calls UpdateRemainsTime
            // on every tick.
            timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, UpdateRemainsTime);
        }
    }

    /// <summary>
    /// Its argument is not read; the time shown comes from CommonModel.SaveTime. It is also called
    /// directly on USER_INFO_UPDATE, and those calls advance the interval counters too.
    /// </summary>
    private void UpdateRemainsTime(float remainSeconds) {
        int saveTime = CommonModel.getInstance().SaveTime;
        if (saveTime <= 0) {
            TextRemainsTime.text = "00:00:00";
        } else {
            // Formats seconds as hh:mm:ss. For example, 3725 gives 3725/3600 = 1, (3725%3600)/60 =
            // 2 and 3725%60 = 5, shown as "01:02:05".
            TextRemainsTime.text = string.Format("{0:d2}:{1:d2}:{2:d2}",
                                                 saveTime / (60 * 60), (saveTime % (60 * 60)) / 60, saveTime % 60);
        }

        UpdateLogoutCountdown();

        // A busy seat with no paid time for at least 20 units of SeatStateKeepDuration plays a
        // hint. Clearing the duration restarts the count, so the sound repeats at most once per
        // 20.
        if (saveTime == 0 &&
            CommonModel.getInstance().SeatBusy &&
            CommonModel.getInstance().SeatStateKeepDuration >= 20) {
            CommonModel.getInstance().ClearSeatStateKeepDuration();
            PlayHintSound();
        }

        // Once time reaches zero, the user state is requested from the server again, as long as
        // the model allows it.
        if (saveTime == 0 && CommonModel.getInstance().UserLoginTimeoutCheckable) {
            Log.Instance.Info("用户游戏时间已消耗完,查询用户登录状态...");
            HttpRequest.Instance.RequestGetUserInfo();
        }

        // Every 60th call, the charging switch follows whether the user has time left, and the
        // shutdown time and helper window are checked.
        if (++ChargeUpdateInteral >= CHARGE_UPDATE_INTERVAL) {
            ChargeUpdateInteral = 0;

            if (saveTime > 0) {
                ChargeSerialPort.Instance.OpenSwitch();
            } else {
                ChargeSerialPort.Instance.CloseSwitch();
            }
            CheckAutoShutdownTime();
            AutoCloseJoyToKeyWindow();
        }

        // The renewal hint appears only while a game is running and past the loading panel.
        // Remaining time must be in (0, hintSeconds], and the game must have run longer than
        // setting.time + 10 seconds. For example, setting.time 30 means no hint before 40 s of
        // play. ShowHelpByPayHint clears the enable flag, so the hint fires once.
        if (!GameLoading.activeSelf && GamePlaying && CommonModel.getInstance().RenewHelpDisplayEnable) {
            int hintSeconds = CommonModel.getInstance().RenewHelpDisplayRemainsTime;
            if (saveTime > 0 && saveTime <= hintSeconds) {
                GameSetting setting = CommonModel.getInstance().SelectGameData;
                //游戏需要延迟检测，因为连接时间太短不需要显示充值提示
                if ((Time.time - GamePlayStartTime) > (setting.time + 10)) {
                    ShowHelpByPayHint();
                }
            }
        }

        // In the lobby, if the lobby window is not the active window, it is activated, focused and
        // brought forward again so gamepad input keeps reaching it.
        if (++CheckActiveWindowInterval >= CHECK_ACTIVE_WINDOW_INTERVAL) {
            CheckActiveWindowInterval = 0;
            if (!GamePlaying) {
                IntPtr main = CurrentWindow;
                IntPtr activeWindow = ScreenHelper.GetActiveWindow();
                if (main != IntPtr.Zero && main != activeWindow) {
                    ScreenHelper.SetActiveWindow(main);
                    ScreenHelper.SetFocus(main);
                    ScreenHelper.SetForegroundWindow(main);
                    Log.Instance.Info("检测到游戏大厅未激活，手柄可能无法使用，激活游戏大厅窗口:" + main);
                }
            }
        }
    }

    /// <summary>
    /// Runs only on the 60-call cycle in UpdateRemainsTime. Once now passes the configured time,
    /// the system shuts down whether or not anyone is logged in.
    /// </summary>
    private void CheckAutoShutdownTime() {
        if (CommonModel.getInstance().ShutdownTimeSetted) {
            DateTime shutdownTime = CommonModel.getInstance().ShutdownTime;
            DateTime now = DateTime.Now;
            if (now.Ticks >= shutdownTime.Ticks) {
                SerialPortModuleController.getInstance().ShutdownSystem();
                return;
            }
            if (CommonModel.getInstance().User == null) {
                return;
            }
            //如果用户在线，显示最后5分钟
            if (shutdownTime.Ticks - now.Ticks < TimeSpan.TicksPerMinute * 5) {
                if (!GameLoading.activeSelf && GamePlaying) {
                    ShowHelpByShutdown();
                } else {
                    GameShutdown.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Cancels the ticker and resets timerId to 0, so AddTimer can register a fresh one.
    /// </summary>
    private void RemoveTimer() {
        if (timerId > 0) {
            TimerUtils.getInstance().removeTimer(timerId);
            timerId = 0;
        }
    }

    /// <summary>
    /// A forced call bypasses the 3-second throttle and does not update HintSoundPlayTime, so it
    /// does not delay the next normal hint.
    /// </summary>
    private void PlayHintSound(bool force = false) {
        if (!force) {
            // 两次播放间隔至少3秒
            if ((HintSoundPlayTime >= 0f) && ((Time.time - HintSoundPlayTime) < 3.0f)) {
                return;
            }
            HintSoundPlayTime = Time.time;
        }
        AudioPlayer.instance.playSound("hint");
    }

    public override string[] CareMessages {
        get {
            return new string[] {
                                         MessageTag.QRCODE_URL_UPDATE,
                                         MessageTag.QRCODE_ONLINE_STATE_UPDATE,
                                         MessageTag.USER_INFO_UPDATE,
                                         MessageTag.USER_HEAD_LOADED,
                                         MessageTag.CLOSE_GAME,
                                         MessageTag.USER_LOGOUT,
                                         MessageTag.SEAT_STATE_UPDATE,
                                         MessageTag.DEVICE_ID_UPDATE,
                                         MessageTag.USER_ADD_TIME,
                                         MessageTag.USER_COST_TIME,
                                         MessageTag.AUTO_UPDATE_STATE,
                                         MessageTag.USER_LOGOUT_BEFORE,
                                         MessageTag.DELETE_GAME,
                                         MessageTag.ADD_GAME,
                                         MessageTag.HIDE_GAME
                                     };
        }
    }

    /// <summary>
    /// USER_LOGOUT_BEFORE uploads the save while the user and selection still exist. CLOSE_GAME
    /// goes through HookCatchKey so the idle video is dismissed as well.
    /// </summary>
    public override void UpdateData(string type) {
        switch (type) {
            case MessageTag.QRCODE_URL_UPDATE:
                UpdateQrcode();
                break;
            case MessageTag.QRCODE_ONLINE_STATE_UPDATE:
                UpdateDeviceState();
                break;
            case MessageTag.USER_INFO_UPDATE:
                UpdateUserInfo();
                UpdateRemainsTime(0);
                break;
            case MessageTag.USER_LOGOUT:
                Logout();
                break;
            case MessageTag.USER_HEAD_LOADED:
                UpdateUserHead();
                break;
            case MessageTag.CLOSE_GAME:
                HookCatchKey();
                break;
            case MessageTag.SEAT_STATE_UPDATE:
                UpdateSeatState();
                break;
            case MessageTag.DEVICE_ID_UPDATE:
                UpdateDevice();
                break;
            case MessageTag.USER_ADD_TIME:
                WhenUserAddTime();
                break;
            case MessageTag.USER_COST_TIME:
                UpdateLogoutCountdownVisible();
                break;
            case MessageTag.AUTO_UPDATE_STATE:
                AutoUpdateStateChanged();
                break;
            case MessageTag.USER_LOGOUT_BEFORE:
                TryUploadGameSave();
                break;
            case MessageTag.DELETE_GAME:
                DeleteGames();
                break;
            case MessageTag.ADD_GAME:
                RefreshGameList();
                break;
            case MessageTag.HIDE_GAME:
                RefreshGameList();
                break;
        }
    }

    /// <summary>
    /// Reuses the tab handler with value true, which rebuilds the current tab and resets the
    /// highlight to its first game.
    /// </summary>
    private void RefreshGameList() {
        LocalDataUtil.GameSettingFilter.RefreshValidGames();
        OnTabToggleValueChanged(true);
    }

    private void UpdateDevice() {
        bool isValid = CommonModel.getInstance().IsDeviceValid;
        TextDeviceId.text = CommonModel.getInstance().DeviceId;
        // The device id turns red while the device is reported invalid.
        if (isValid) {
            TextDeviceId.color = Color.white;
        } else {
            TextDeviceId.color = Color.red;
        }
    }

    private void UpdateQrcode() {
        String qrcodeUrl = CommonModel.getInstance().QRCodeUrl;
        // A new QR code is generated only for a valid device; otherwise the previous image stays.
        if (CommonModel.getInstance().IsDeviceValid) {
            QrCode.Generate(qrcodeUrl);
        }
    }

    /// <summary>
    /// 根据ID从列表删除游戏
    /// </summary>
    private void DeleteGames() {
        // InvalidGames holds ids of removed games. A running removed game is closed; a removed
        // game that is only selected is deselected and its info panel hidden.
        HashSet<int> games = CommonModel.getInstance().InvalidGames;
        if (games != null) {

            GameSetting setting = CommonModel.getInstance().SelectGameData;
            if (setting != null && games.Contains(setting.id)) {
                if (GamePlaying) {
                    CloseGame();
                } else {
                    CommonModel.getInstance().SelectGame(null);
                    GameInfo.SetActive(false);
                }
            }
        }

        //删除已经在播放了的游戏
        if (games != null && GameIdleVideoPlayer.Instance.gameObject.activeSelf && games.Contains(GameIdleVideoPlayer.Instance.PlayingGameId)) {
            GameIdleVideoPlayer.Instance.PlayRandomGameVideo();
        }

        RefreshGameList();
    }

    private void AutoUpdateStateChanged() {
        TextStatus.text = CommonModel.getInstance().UpdateText;
    }

    private void UpdateLogoutCountdownVisible() {

        // A start time of 0 means no payment countdown is active, so the label is hidden.
        if (CommonModel.getInstance().UserLogoutCountdownStartTime == 0) {
            if (TextLogoutCountdown.gameObject.activeSelf) {
                TextLogoutCountdown.gameObject.SetActive(false);
            }
        } else {
            if (!TextLogoutCountdown.gameObject.activeSelf) {
                TextLogoutCountdown.gameObject.SetActive(true);
            }
            UpdateLogoutCountdown();
        }
    }

    private void UpdateLogoutCountdown() {
        float startTime = CommonModel.getInstance().UserLogoutCountdownStartTime;
        if (startTime > 0) {
            // Seconds left of a 175-second window, rounded up and floored at 0. For example,
            // started at 100 and now 160 gives ceil(175 - 60) = 115. At 0, a save-time request is
            // sent on every call while the start time stays set.
            float remains = Mathf.Max(0, Mathf.Ceil(175f - (Time.time - startTime)));
            TextLogoutCountdown.text = string.Format("(<color=yellow>{0}秒</color>)完成支付", remains);
            if (remains <= 0) {
                Log.Instance.Info("登录后未完成支付,自动退出登录");
                HttpRequest.Instance.RequestSaveTime();
            }
        }
    }

    private void WhenUserAddTime() {
        // Buying time counts as activity, so the 180-second auto-logout timer restarts.
        UserIdleTime = 0;
        if (CommonModel.getInstance().HelpMode == GameHelpMode.off) {
            //没有提示直接返回，此情况应该不存在
            return;
        }

        int saveTime = CommonModel.getInstance().SaveTime;
        int hintSeconds = CommonModel.getInstance().RenewHelpDisplayRemainsTime;

        // Closes a showing overlay once remaining time rises above the renewal threshold.
        if (HelpDisplaying && saveTime > hintSeconds) {
            //时间足够时，关闭提示
            CloseHelp();
        }
    }

    private void UpdateDeviceState() {
        // Shows offline only when a device id exists and the device is not online, so nothing
        // appears before the id arrives.
        bool offline = CommonModel.getInstance().DeviceId != null && !CommonModel.getInstance().Online;
        GoOffline.SetActive(offline);
    }

    private void UpdateSeatState() {
        // A seat turning busy stops the idle video.
        if (CommonModel.getInstance().SeatBusy && GameIdleVideoPlayer.Instance.gameObject.activeSelf) {
            IdleTime = 0;
            GameIdleVideoPlayer.Instance.gameObject.SetActive(false);
        }
    }

    private void Logout() {
        UpdateUserInfo();
        // UpdateUserInfo runs first, so the UI reflects the logged-out state before the game is
        // closed.
        CloseGame();
    }

    private void UpdateUserInfo() {
        UserInfo user = CommonModel.getInstance().User;

        if (user != null) {
            GoPlayerInfo.SetActive(true);
            GoLoginTip.SetActive(false);
            TextPlayerName.text = user.nickname;

            // A true result means the head image is still loading. The old texture is cleared
            // until USER_HEAD_LOADED calls UpdateUserHead.
            bool loading = HttpRequest.Instance.RequestPlayerHead(user.headimgurl);
            if (loading) {
                RawimageHead.texture = null;
            }
            //用户已经登陆则暂停背景视频，显示背景图
            if (GameIdleVideoPlayer.Instance.gameObject.activeSelf) {
                IdleTime = 0;
                GameIdleVideoPlayer.Instance.gameObject.SetActive(false);
            }
        } else {
            GoPlayerInfo.SetActive(false);
            GoLoginTip.SetActive(true);
        }
        if (BtnTestAddTime.gameObject.activeSelf) {
            // The test button can only be used while someone is logged in.
            BtnTestAddTime.interactable = user != null;
        }
    }

    private void UpdateUserHead() {
        RawimageHead.texture = CommonModel.getInstance().HeadTexture;
    }

    protected override void AddUIListener() {
        BtnTestAddTime.onClick.AddListener(OnClickBtnTestAddTime);
    }

    protected override void RemoveUIListener() {
        BtnTestAddTime.onClick.RemoveListener(OnClickBtnTestAddTime);
        ToggleOther.onValueChanged.RemoveListener(OnToggleOtherValueChanged);
        ToggleRecomment.onValueChanged.RemoveListener(OnToggleRecommentValueChanged);
    }

    private void OnClickBtnTestAddTime() {
    }

    private void OnToggleOtherValueChanged(bool value) {

    }

    private void OnToggleRecommentValueChanged(bool value) {

    }

    private void InitGameTab() {
        List<string> tabnames = new List<string>(TabNames);

        //TAB初始化
        Transform parent = ToggleRecomment.transform.parent;
        for (int i = 0; i < tabnames.Count; i++) {
            Toggle toggle = null;
            if (parent.childCount <= i) {
                toggle = Instantiate(ToggleOther, parent);
            } else {
                toggle = parent.GetChild(i).GetComponent<Toggle>();
            }

            // The name is set to the index so that OnTabToggleValueChanged can parse the tab index
            // back from it.
            toggle.name = i.ToString();
            toggle.onValueChanged.AddListener(OnTabToggleValueChanged);
            toggle.GetComponentInChildren<Text>().text = tabnames[i];
            ToggleTabList.Add(toggle);

            //隐藏恐怖游戏
            if (i == GameType.KongBuYouXi.GetHashCode()) {
                toggle.gameObject.SetActive(false);
            }
        }
    }

    private void OnTabToggleValueChanged(bool value) {
        //只处理打开的情况
        if (!value) {
            return;
        }
        //查找打开的TAB
        Toggle toggle = ToggleTabList.Find(t => t.isOn);
        if (toggle == null) {
            return;
        }
        // Switching tabs always starts the highlight at the first game.
        int index = Int32.Parse(toggle.name);
        CurrentTabIndex = index;
        CurrentGameIndex = 0;
        UpdateGameList();
        UpdateGameSelected();
    }

    private void UpdateGameList() {
        List<GameSetting> list;
        int i = 0;
        // Tab 0 uses the recommended list. Any other index is cast to GameType to fetch that
        // category.
        if (CurrentTabIndex == 0) {
            list = LocalDataUtil.GameSettingFilter.RecomentGameList;
        } else {
            list = LocalDataUtil.GameSettingFilter.GetGameListByType((GameType)CurrentTabIndex);
        }
        CurrentGames = list;

        int count = list.Count;//当前Tab内游戏数量

        //对象池自动扩张
        if (GameList.Count < count) {
            GameItem template = GameItems[0];
            while (GameList.Count < count) {
                GameItem item = Instantiate(template, template.transform.parent);
                GameList.Add(item);
            }
        }

        for (; i < count; i++) {
            GameItem item = GameList[i];
            if (!item.gameObject.activeSelf) {
                item.gameObject.SetActive(true);
            }
            // Clears the old highlight; UpdateGameSelected sets the new one afterward.
            if (item.Selected) {
                item.Selected = false;
            }
            item.UpdateGame(list[i]);
        }
        // Items beyond the current game count are hidden rather than destroyed, so they can be
        // reused by the next tab.
        for (; i < GameList.Count; i++) {
            GameItem item = GameList[i];
            if (item.gameObject.activeSelf) {
                item.gameObject.SetActive(false);
            }
        }

        ScrollViewList.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Choosing a game counts as activity, so both idle timers restart.
    /// </summary>
    private void UpdateGameSelected() {
        IdleTime = 0f;
        UserIdleTime = 0f;

        // With an empty list the upper clamp gives Count - 1 = -1. The loop then does nothing, and
        // SelectGame returns early on an index below 0.
        if (CurrentGameIndex < 0) {
            CurrentGameIndex = 0;
        } else if (CurrentGameIndex > CurrentGames.Count - 1) {
            CurrentGameIndex = CurrentGames.Count - 1;
        }
        //通知所有GameItem更新选中状态
        for (int i = 0; i < CurrentGames.Count; i++) {
            GameList[i].Selected = CurrentGameIndex == i;
        }

        //判断是否需要滚动

        if (CurrentGameIndex < Layout.constraintCount) {
            ScrollViewList.verticalNormalizedPosition = 1f;
            return;
        }

        //总行数
        int rowCount = Mathf.CeilToInt((float)CurrentGames.Count / Layout.constraintCount);
        //最后一行游戏最小索引
        int lastRowGameIndex = Mathf.Max(0, Layout.constraintCount * (rowCount - 1));
        if (CurrentGameIndex >= lastRowGameIndex) {
            ScrollViewList.verticalNormalizedPosition = 0;
            return;
        }

        float contentHeight = ScrollViewList.content.rect.height;
        float viewHeight = ScrollViewList.viewport.rect.height;

        if (contentHeight <= viewHeight) {
            return;
        }

        float scrollHeight = contentHeight - viewHeight;//滚动区域高度
        float itemHeight = Layout.cellSize.y;
        float spacingHeight = Layout.spacing.y;

        int rowIndex = CurrentGameIndex / Layout.constraintCount;
        // reach1 is the normalized position that puts the row's top at the viewport top. reach2
        // puts the row's bottom at the viewport bottom. Example: cell 200, spacing 20, view 500,
        // content 1400, 4 columns, index 9. That is row 2 with offset 440, so reach1 = 1 - 440/900
        // ≈ 0.51 and reach2 = 1 - 140/900 ≈ 0.84.
        float targetOffsetY = (itemHeight + spacingHeight) * rowIndex;
        float targetOffsetY2 = targetOffsetY - (viewHeight - itemHeight);
        //当距离顶部比例reach1，让item1在顶部时候2行均显示
        float reach1 = 1 - (targetOffsetY / scrollHeight);
        float reach2 = 1 - (targetOffsetY2 / scrollHeight);
        if (reach1 > 1f) {
            reach1 = 1f;
        }
        if (reach1 < 0f) {
            reach1 = 0f;
        }
        if (reach2 > 1f) {
            reach2 = 1f;
        }
        if (reach2 < 0f) {
            reach2 = 0f;
        }

        float scrollY = ScrollViewList.verticalNormalizedPosition;
        // Inside [reach1, reach2] the row is fully visible and nothing moves. Otherwise the view
        // jumps to the nearer bound. In the example, from position 1.0 it moves to 0.84.
        if (scrollY >= reach1 && scrollY <= reach2) {
            return;
        }

        if (Mathf.Abs(scrollY - reach1) < Mathf.Abs(scrollY - reach2)) {
            ScrollViewList.verticalNormalizedPosition = reach1;
        } else {
            ScrollViewList.verticalNormalizedPosition = reach2;
        }
    }

    private void SetCD(float duration) {
        CDTime = duration;
    }

    private void Update() {
        // Paid time is counted on every frame except while the loading panel is up, including
        // during a game.
        if (!GameLoading.activeSelf) {
            CheckCostTime();
        }
        UserInfo user = CommonModel.getInstance().User;
        //原有逻辑
        if (user == null) {
            if (!GamePlaying && !GameIdleVideoPlayer.Instance.gameObject.activeSelf) {
                IdleTime += Time.deltaTime;
                if (IdleTime >= 180.0f) {
                    IdleTime = 0;
                    GameIdleVideoPlayer.Instance.gameObject.SetActive(true);
                }
            }
            UserIdleTime = 0;
        } else {
            IdleTime = 0;

            // Only selection changes, SelectGame or adding time reset UserIdleTime. After 180 s
            // without these, the session is saved, which ends the login.
            if (!GamePlaying && user.saveTime > 0) {
                UserIdleTime += Time.deltaTime;
                if (UserIdleTime >= 180f) {
                    UserIdleTime = 0;
                    Log.Instance.Info("180秒无操作,自动退出登录");

                    HttpRequest.Instance.RequestSaveTime();
                }
            }
        }

        if (GamePlaying) {
            return;
        }

        // While in the lobby, the window is forced topmost every 0.5 s once screen setup has
        // finished.
        if (Time.time - TopMostSetTime > 0.5f && ScreenSizeInit.Inited) {
            TopMostSetTime = Time.time;
            ScreenHelper.SetTopMost();
        }

        //游戏视频播放状态处理
        if (GameIdleVideoPlayer.Instance.gameObject.activeSelf) {
            //简单判断键盘按键输入和4个手柄按键输入
            if (
                Input.anyKeyDown
                || Input.GetKeyDown(KeyCode.Joystick1Button0)
                || Input.GetKeyDown(KeyCode.Joystick1Button1)
                || Input.GetKeyDown(KeyCode.Joystick1Button2)
                || Input.GetKeyDown(KeyCode.Joystick1Button3)
            ) {
                IdleTime = 0;
                GameIdleVideoPlayer.Instance.gameObject.SetActive(false);
            }
            return;
        }

        //冷却中
        if (CDTime > 0) {
            CDTime -= Time.deltaTime;
            return;
        }

        //循环判断手柄按键
        CheckUserInput();

    }

    /// <summary>
    /// 更新游玩时间
    /// </summary>
    private void CheckCostTime() {
        // WaitingCostTime accumulates frame time. Nothing here lowers it, so these conditions are
        // checked against the same running total every frame.
        UserInfo user = CommonModel.getInstance().User;
        if (user != null) {
            float interval = CommonModel.getInstance().RequestUpdateCostTimeInterval;
            if (user.saveTime > 0) {
                float time = CommonModel.getInstance().WaitingCostTime;
                int gameId = 0;

                time += Time.deltaTime;
                CommonModel.getInstance().WaitingCostTime = time;

                // 剩余时间已经在本地时间耗光了的情况
                if (time >= user.saveTime) {

                    if (GamePlaying) {
                        GameSetting setting = CommonModel.getInstance().SelectGameData;
                        gameId = setting == null ? 0 : setting.id;
                    }
                    HttpRequest.Instance.RequestCostTime(gameId, user.saveTime);
                } else if (time >= interval) {
                    if (GamePlaying) {
                        GameSetting setting = CommonModel.getInstance().SelectGameData;
                        gameId = setting == null ? 0 : setting.id;
                    }
                    // Reports only whole multiples of the interval. For example, interval 60 and
                    // time 61.3 gives 61.3 - 1.3 = 60.
                    HttpRequest.Instance.RequestCostTime(gameId, Mathf.FloorToInt(time - (time % interval)));
                }

                // When time runs out, the game is closed. If no game is running, CloseGame still
                // clears the selection and hides the panels.
                if (user.saveTime <= time) {
                    //时间已耗光，关闭游戏
                    CloseGame();
                }
            }
        }
    }

    private void CheckUserInput() {
        UserInfo user = CommonModel.getInstance().User;
        // While a game is selected and its info panel is open, only cancel and start are handled.
        // The return blocks tab and grid navigation.
        if (CommonModel.getInstance().SelectGameData != null) {
            //取消Select游戏
            if (Input.GetKeyDown(KeyCode.Joystick1Button1) ||
                Input.GetKeyDown(KeyCode.Backspace)) {
                CommonModel.getInstance().SelectGame(null);
                GameInfo.SetActive(false);
            }
            //开始游戏游戏
            else if (Input.GetKeyDown(KeyCode.Joystick1Button0) ||
                     Input.GetKeyDown(KeyCode.Return)) {
                // Starting needs a logged-in user and nonzero time; otherwise only the hint sound
                // plays.
                if (user != null && CommonModel.getInstance().SaveTime != 0) {
                    PlayGame();
                } else {
                    PlayHintSound();
                }
            }
            return;
        } else {
            //Select游戏
            if (Input.GetKeyDown(KeyCode.Joystick1Button0) ||
                Input.GetKeyDown(KeyCode.Return)) {
                SelectGame(CurrentGameIndex);
                return;
            }
        }
        //向左切换Tab
        if (Input.GetKeyDown(KeyCode.Joystick1Button4)) {
            if (CurrentTabIndex > 0) {
                CurrentTabIndex--;
            } else {
                CurrentTabIndex = ToggleTabList.Count - 1;
            }
            while (!ToggleTabList[CurrentTabIndex].gameObject.activeSelf) {
                CurrentTabIndex--;
                if (CurrentTabIndex < 0) {
                    CurrentTabIndex = ToggleTabList.Count - 1;
                }
            }
            ToggleTabList[CurrentTabIndex].isOn = true;
            return;
        }
        //向右切换
        if (Input.GetKeyDown(KeyCode.Joystick1Button5)) {
            if (CurrentTabIndex < ToggleTabList.Count - 1) {
                CurrentTabIndex++;
            } else {
                CurrentTabIndex = 0;
            }
            while (!ToggleTabList[CurrentTabIndex].gameObject.activeSelf) {
                CurrentTabIndex++;
                if (CurrentTabIndex >= ToggleTabList.Count) {
                    CurrentTabIndex = 0;
                }
            }
            ToggleTabList[CurrentTabIndex].isOn = true;
            return;
        }
        float xAxis = Input.GetAxis("Horizontal");
        float yAxis = Input.GetAxis("Vertical");
        bool changed = false;
        // Only the stronger stick axis moves the highlight, so a diagonal press counts as a single
        // direction.
        if (Mathf.Abs(xAxis) > Mathf.Abs(yAxis)) {
            changed = MoveHorizontal(xAxis);
        } else {
            changed = MoveVertical(yAxis);
        }
        if (changed) {
            UpdateGameSelected();
        }

        //音量调节
        float lrtrDelta = Input.GetAxis("LTRT");
        if (lrtrDelta != 0.0f) {
            SetVolumn(lrtrDelta);
        }
    }

    private void SetVolumn(float delta) {
        // While held, volume changes at most one step every 0.1 s.
        if (Time.time - VolumnSetTime < 0.1f) {
            return;
        }
        VolumnSetTime = Time.time;
        if (delta < 0.0f) {
            ScreenHelper.VolumeDown();
        } else {
            ScreenHelper.VolumeUp();
        }
    }

    private bool MoveHorizontal(float offset) {
        if (Time.time - horizontalMoveTime < MoveCD) {
            return false;
        }
        if (Mathf.Abs(offset) < MoveDelta) {
            return false;
        }
        // The timestamp is updated even when the highlight sits at an edge and cannot move. Moving
        // right from the end of a row goes to the start of the next row, because the index is
        // linear.
        horizontalMoveTime = Time.time;
        if (offset < 0) {
            if (CurrentGameIndex > 0) {
                CurrentGameIndex--;
                return true;
            }
        } else if (offset > 0) {
            if (CurrentGameIndex < CurrentGames.Count - 1) {
                CurrentGameIndex++;
                return true;
            }
        }
        return false;
    }

    private bool MoveVertical(float offset) {
        if (Time.time - verticalMoveTime < MoveCD) {
            return false;
        }
        if (Mathf.Abs(offset) < MoveDelta) {
            return false;
        }
        verticalMoveTime = Time.time;
        int col = Layout.constraintCount;
        // Positive vertical input moves up one row when not in the first row. Moving down jumps
        // one row, or to the last game. For example, with 10 games and 4 columns, index 7 goes to
        // min(9, 11) = 9.
        if (offset > 0) {
            if (CurrentGameIndex >= col) {
                CurrentGameIndex -= col;
                return true;
            }
        } else if (offset < 0) {
            if (CurrentGameIndex < CurrentGames.Count - 1) {
                CurrentGameIndex = Mathf.Min(CurrentGames.Count - 1, CurrentGameIndex + col);
                return true;
            }
        }
        return false;
    }

    public void OnPointerClick(PointerEventData eventData) {
        GameObject go = eventData.pointerCurrentRaycast.gameObject;
        if (go.CompareTag(Tag.Target)) {
            //检测当前选中的对象是不是列表里的对象
            GameItem gameItem = go.GetComponent<GameItem>();
            if (gameItem == null) {
                return;
            }
            int index = GameList.IndexOf(gameItem);

            // A click on the already highlighted item opens it. A click on any other item only
            // moves the highlight there.
            if (index == CurrentGameIndex) {
                SelectGame(index);
            } else {
                CurrentGameIndex = index;
                UpdateGameSelected();
            }
        }
    }

    private void SelectGame(int gameIndex) {
        IdleTime = 0f;
        UserIdleTime = 0f;
        //玩家未登录 或 游戏时间用完 ，播放提示音效
        if (CommonModel.getInstance().User == null || CommonModel.getInstance().SaveTime == 0) {
            PlayHintSound();
            return;
        }
        //当前Tab内没有游戏
        if (gameIndex < 0) {
            return;
        }
        CommonModel.getInstance().SelectGame(CurrentGames[gameIndex]);
        GameInfo.SetActive(true);
    }

    /// <summary>
    /// 玩游戏
    /// </summary>
    private void PlayGame() {
        GameSetting setting = CommonModel.getInstance().SelectGameData;

        // 需要给相对路径添加盘符
        if (!new Regex(@"(C|D|E|F):/").Match(setting.exe).Success) {
            setting.exe = "D:/" + setting.exe;
        }

        if (!CommonModel.getInstance().IsDeviceValid) {
            return;
        }
        if (File.Exists(setting.exe)) {
            OpenGame();
        } else {
            Log.Instance.Info("游戏路径不存在:" + setting.exe);
        }
    }

    /// <summary>
    /// 打游戏
    /// </summary>
    private void OpenGame() {
        if (GamePlaying) {
            return;
        }
        GameSetting setting = CommonModel.getInstance().SelectGameData;
        Log.Instance.Info(String.Format("PlayGame id={0},name={1}", setting.id, setting.name));

        GameSaveName saveFile = GameModel.getInstance().GetSaveGameName(setting.id);
        // setting.gameData is the game's own save-file path. A downloaded save for this game,
        // stored under persistentDataPath/Game, overwrites it. Without one, the existing save is
        // deleted so the game starts without it.
        if (!String.IsNullOrEmpty(setting.gameData)) {
            if (saveFile != null) {
                string gameDataDir = Path.Combine(Application.persistentDataPath, "Game");
                string gameDataFileName = Path.Combine(gameDataDir, saveFile.saveName);

                if (File.Exists(gameDataFileName)) {
                    try {
                        //未指定游戏档位文件是替换解压后的游戏档位文件
                        File.Copy(gameDataFileName, setting.gameData, true);
                        Log.Instance.Info(string.Format("拷贝存档文件{0}:{1}", gameDataDir, setting.gameData));
                    } catch (Exception ex) {
                        Log.Instance.Info("拷贝存档文件失败:" + gameDataDir);
                        Log.Instance.Info(ex.Message);
                    }
                } else {
                    try {
                        //没有下载中的游戏档位文件的情况下，删除原有相关游戏档位文件
                        if (File.Exists(setting.gameData)) {
                            File.Delete(setting.gameData);
                        }
                        Log.Instance.Info("玩家存档未下载好,删除游戏现有存档");
                    } catch {
                        //simple defend from error case:
                        // file when deleting isn't opened by game together
                        ;
                    }
                }

            } else {
                try {
                    if (File.Exists(setting.gameData)) {
                        File.Delete(setting.gameData);
                    }
                } catch {
                    //simple defend from error case:
                    // file when deleting isn't opened by game together
                    ;
                }
            }
        }

        ProcessStartInfo StartInfo = new ProcessStartInfo();
        StartInfo.UseShellExecute = false;
        if (File.Exists(setting.exe)) {
            StartInfo.FileName = setting.exe;
        }

        // GamePlaying is set and the loading panel shown before the process starts. Update then
        // stops handling lobby input, and overlays stay off while loading.
        GamePlayStartTime = Time.time;
        GamePlaying = true;
        GameLoading.SetActive(true);
        if (GameInfo.activeSelf) {
            GameInfo.SetActive(false);
        }
        Log.Instance.Info("Open Game");

        // The working directory is set to the executable's folder, so relative paths inside the
        // game resolve from there.
        FileInfo info = new FileInfo(StartInfo.FileName);
        StartInfo.WorkingDirectory = info.DirectoryName;

        AutoKeyEnter = AutoKeyWindowConfigurationName.ContainsKey(setting.id);

        GameProcess = new Process();
        GameProcess.StartInfo = StartInfo;
        GameProcess.Start();


        Log.Instance.Info(StartInfo.FileName);
        StartCoroutine(CheckGameProcess());
    }

    private IEnumerator CheckGameProcess() {
        float startTime = Time.time;
        int autoEnterTimes = 0;
        // Waits one frame before the first check.
        yield return 1;
        while (true) {
            if (!GamePlaying || GameProcess == null) {
                break;
            }
            // The game is closed as soon as the started process exits or is no longer found by
            // name.
            if (GameProcess.HasExited) {
                CloseGame();
                break;
            }

            //扫描进程是否存在，是否有报错的情况，存在 退出界面
            bool ProcessChanged = false;
            try {
                if (Process.GetProcessesByName(GameProcess.ProcessName).Length == 0) {
                    CloseGame();
                    break;
                }
            } catch (Exception) {
                ProcessChanged = true;
            }

            // For the listed games, the helper runs every 3 s while loading is shown, at most 3
            // times, at about 3, 6 and 9 s. The next pass turns AutoKeyEnter off.
            if (AutoKeyEnter && !ProcessChanged && (Time.time - startTime >= 3f)) {
                GameSetting setting = CommonModel.getInstance().SelectGameData;
                startTime = Time.time;
                autoEnterTimes++;
                if (GameLoading.activeSelf && autoEnterTimes <= 3 && setting != null) {
                    AutoClickPlay_1109_1114(setting.id);
                } else {
                    AutoKeyEnter = false;
                    Debug.Log("停止按键回车");
                }
            }

            if (ProcessChanged) {
                yield return new WaitForSeconds(0.1f);
            } else {
                yield return 1;
            }
        }
    }

    /// <summary>
    /// 模拟键盘输入
    /// 原因：游戏1109, 1114启动后会显示声音配置界面，需要人为的按一下回车键该游戏才能正常启动
    ///       该脚本用高级语言模拟按键使游戏能正常启动
    /// </summary>
    private void AutoClickPlay_1109_1114(int gameId) {
        // Runs the helper executable from the Tools folder beside the lobby executable. It does
        // nothing beyond logging if the file is missing.
        string workingDirectory = GetWorkingDirectory();
        string appFileName = Path.Combine(workingDirectory, @"Tools/AutoClick_1109_1114.exe");
        if (File.Exists(appFileName)) {
            Log.Instance.Info("启动外部脚本程序：" + appFileName);
            var start = new ProcessStartInfo {
                WorkingDirectory = workingDirectory,
                FileName = appFileName,
                UseShellExecute = false
            };
            Process.Start(start);
        } else {
            Log.Instance.Info("未找到脚本程序:AutoClick_1109_1114.exe");
        }
    }

    /// <summary>
    /// 模拟键盘输入
    /// 原因：需要自动关闭被设置为用AD键控制上下键的JoyToKey窗口
    /// </summary>
    private void AutoCloseJoyToKeyWindow() {
        // Does nothing unless a top-level window with exactly that title exists.
        if (ScreenHelper.FindWindow(null, "JoyToKey") == IntPtr.Zero) {
            return;
        }

        string workingDirectory = GetWorkingDirectory();
        string appFileName = Path.Combine(workingDirectory, @"Tools/AutoCloseJoyToKey.exe");
        if (File.Exists(appFileName)) {
            Log.Instance.Info("启动外部脚本程序：" + appFileName);
            var start = new ProcessStartInfo {
                WorkingDirectory = workingDirectory,
                FileName = appFileName,
                UseShellExecute = false
            };
            Process.Start(start);
        } else {
            Log.Instance.Info("未找到脚本程序:AutoCloseJoyToKey.exe");
        }
    }

    /// <summary>
    /// Prefers the current directory when it contains productName.exe. Otherwise it uses the main
    /// module's folder, and returns null if neither exists.
    /// </summary>
    private string GetWorkingDirectory() {
        string appName = Application.productName;

        string appDirectory = Environment.CurrentDirectory;
        string appFileName = Path.Combine(appDirectory, appName + ".exe");

        if (File.Exists(appFileName)) {
            return appDirectory;
        }
        appFileName = Process.GetCurrentProcess().MainModule.FileName;
        if (File.Exists(appFileName)) {
            return Path.GetDirectoryName(appFileName);
        }
        return null;
    }

    private void TryUploadGameSave() {
        GameSetting setting = CommonModel.getInstance().SelectGameData;
        UserInfo user = CommonModel.getInstance().User;
        // A save is uploaded only while a game runs and both a selection and a user exist. The
        // player's openid identifies the owner.
        if (GamePlaying && setting != null && user != null) {
            //保存游戏档位
            HttpRequest.Instance.RequestUploadGameSave(user.openid, setting.id);
        }
    }


    /// <summary>
    /// 关闭游戏
    /// </summary>
    private void CloseGame() {
        if (GameLoading.activeSelf) {
            GameLoading.SetActive(false);
        }
        if (GameInfo.activeSelf) {
            GameInfo.SetActive(false);
        }

        // The save is uploaded before SelectGame(null), because TryUploadGameSave reads the
        // current selection.
        TryUploadGameSave();

        CommonModel.getInstance().SelectGame(null);
        // The steps below run only once per game, even if CloseGame is called again.
        if (!GamePlaying) {
            return;
        }
        GamePlaying = false;
        GameVideoPlayer.Instance.Resume();
        // Kills the process only if it is still running, then releases the Process handle.
        if (GameProcess != null && !GameProcess.HasExited) {
            GameProcess.Kill();
        }
        if (GameProcess != null) {
            GameProcess.Close();
        }
        GameProcess = null;
        Log.Instance.Info("CloseGame");
        CloseHelp();
        SetCD(0.5f);
        StartCoroutine(RestoreWindowDelay());
    }

    /// <summary>
    /// Remembers the cursor position, then shows and focuses the lobby window over the next frames.
    /// After 0.1 s it repeats this unless a new game has started, then puts the cursor back.
    /// </summary>
    private IEnumerator RestoreWindowDelay() {
        ScreenHelper.GetCursorPosition();
        yield return 1;
        ScreenHelper.ShowWindow();
        yield return 1;
        ScreenHelper.FocusWindow();
        yield return new WaitForSeconds(0.1f);
        if (!GamePlaying) {
            ScreenHelper.ShowWindow();
            ScreenHelper.FocusWindow();
        }
        yield return new WaitForSeconds(0.1f);
        ScreenHelper.SetCursorPosition();
    }

    /// <summary>
    /// 检测关闭游戏键
    /// </summary>
    public void HookCatchKey() {
        if (GameIdleVideoPlayer.Instance.gameObject.activeSelf) {
            IdleTime = 0;
            GameIdleVideoPlayer.Instance.gameObject.SetActive(false);
        }
        CloseGame();
        Log.Instance.Info("关闭游戏");
    }

    /// <summary>
    /// Help is shown only during a running game, past loading, when overlays are allowed for that
    /// game. A renewal hint is protected for 20 s and a shutdown hint for 5 s. Help then lasts 0.5
    /// s from the press. If an overlay is already up, only the mode and timing change, and the
    /// running coroutine follows them.
    /// </summary>
    public void HookCatchHelp() {
        if (!GamePlaying) {
            //未启动游戏状态，不显示帮助
            return;
        }
        if (GameLoading.activeSelf) {
            //游戏加载时不显示帮助
            return;
        }
        if (IsOverlayDisable) {
            return;
        }

        GameHelpMode oldMode = CommonModel.getInstance().HelpMode;
        if (HelpDisplaying) {
            if (oldMode == GameHelpMode.renew) {
                // 续费提示保持20秒
                if (Time.realtimeSinceStartup - HelpDisplayStartTime < 20f) {
                    return;
                }
            } else if (oldMode == GameHelpMode.shutdown) {
                if (Time.realtimeSinceStartup - HelpDisplayStartTime < 5f) {
                    return;
                }
            }
        }
        HelpDisplayDuration = 0.5f;
        HelpDisplayStartTime = Time.realtimeSinceStartup;
        CommonModel.getInstance().HelpMode = GameHelpMode.help;
        if (!HelpDisplaying) {
            HelpDisplayCoroutine = StartCoroutine(DisplayHelp());
        }
    }

    private void ShowHelpByPayHint() {
        if (IsOverlayDisable) {
            return;
        }

        // The enable flag is cleared before the user check, so the hint is used up even when
        // nobody is logged in.
        CommonModel.getInstance().RenewHelpDisplayEnable = false;
        UserInfo user = CommonModel.getInstance().User;
        if (user == null) {
            return;
        }
        // The renewal overlay lasts 60 s unless it is closed or replaced.
        HelpDisplayDuration = 60;
        HelpDisplayStartTime = Time.realtimeSinceStartup;
        CommonModel.getInstance().HelpMode = GameHelpMode.renew;
        if (!HelpDisplaying) {
            HelpDisplayCoroutine = StartCoroutine(DisplayHelp());
        } else {
            Log.Instance.Info("帮助显示中");
        }
        Log.Instance.Info("显示续费提示");
    }

    private void ShowHelpByShutdown() {
        if (IsOverlayDisable) {
            return;
        }
        UserInfo user = CommonModel.getInstance().User;
        if (user == null) {
            return;
        }

        //游戏中关机时为15秒
        HelpDisplayDuration = 15;
        HelpDisplayStartTime = Time.realtimeSinceStartup;
        CommonModel.getInstance().HelpMode = GameHelpMode.shutdown;
        if (!HelpDisplaying) {
            HelpDisplayCoroutine = StartCoroutine(DisplayHelp());
        } else {
            Log.Instance.Info("帮助显示中");
        }
        Log.Instance.Info("显示关机提示");
    }

    /// <summary>
    /// 是否禁止显示覆盖提示
    /// </summary>
    private bool IsOverlayDisable {
        get {
            // Overlays are off during loading and for games whose setting disables them.
            if (GameLoading.activeSelf) {
                return true;
            }
            GameSetting setting = CommonModel.getInstance().SelectGameData;
            if (setting != null) {
                if (setting.overlayDisable) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Stops the running overlay and undoes what DisplayHelp changed. The lobby window is hidden
    /// again only if a game is still running.
    /// </summary>
    private void CloseHelp() {
        if (!HelpDisplaying) {
            return;
        }
        HelpDisplaying = false;
        if (HelpDisplayCoroutine != null) {
            StopCoroutine(HelpDisplayCoroutine);
            HelpDisplayCoroutine = null;
        }
        if (GamePlaying) {
            ScreenHelper.HideWindow();
        }
        Camera.main.GetComponent<TransparencyCamera>().enabled = false;
        transform.parent.GetComponent<Canvas>().enabled = true;
        GameHelp.SetActive(false);
    }

    private IEnumerator DisplayHelp() {
        HelpDisplaying = true;
        Log.Instance.Info("显示帮助");
        // The transparency camera is turned on and the main canvas off, so only the GameHelp panel
        // draws over the game.
        TransparencyCamera transparency = Camera.main.GetComponent<TransparencyCamera>();
        transparency.enabled = true;

        Canvas mainCanvas = transform.parent.GetComponent<Canvas>();
        mainCanvas.enabled = false;
        GameHelp.SetActive(true);

        int tryShowTimes = 0;
        // Shows the window and forces it topmost during the first three frames only. It then waits
        // using realtime until the current duration has passed.
        do {
            if (tryShowTimes < 3) {
                tryShowTimes++;
                ScreenHelper.ShowWindow();
                ScreenHelper.SetTopMost();
            }
            yield return 1;
        } while (Time.realtimeSinceStartup - HelpDisplayStartTime < HelpDisplayDuration);

        HelpDisplaying = false;
        ScreenHelper.HideWindow();
        transparency.enabled = false;
        mainCanvas.enabled = true;
        GameHelp.SetActive(false);
        HelpDisplayCoroutine = null;
        //这里有个系统BUG , 从显示到隐藏，会unity再次将unity窗口置顶且会碍事卡线程，以下判断主要为了修复该BUG

        //为什么无法获取当前活动窗口句柄
        if (GamePlaying && GameProcess != null && !GameProcess.HasExited) {
            IntPtr gameHandler = ScreenHelper.FindWindow(null, GameProcess.ProcessName);
            if (gameHandler != IntPtr.Zero) {
                ScreenHelper.SetActiveWindow(gameHandler);
                ScreenHelper.SetFocus(gameHandler);
                ScreenHelper.SetForegroundWindow(gameHandler);
                Log.Instance.Info("关闭帮助后激活游戏窗口:" + gameHandler);
            }
        }
    }

    /// <summary>
    /// Kills a game that is still running when the lobby quits. Any exception during this is
    /// ignored so the quit goes ahead.
    /// </summary>
    private void OnApplicationQuit() {
        try {
            if (GameProcess != null) {
                if (!GameProcess.HasExited) {
                    GameProcess.Kill();
                    GameProcess.Close();
                }
                GameProcess = null;
            }
        } catch {
            //simple catch
        }

    }
}
