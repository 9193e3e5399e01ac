using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using common;
using common.constant;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The kiosk screen from the program's start: browsing, details and launch, overlays, idle video, supervision.</summary>
public class KioskTests
{
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr FindWindowW(string className, string title);
    [DllImport("user32.dll")] static extern int standin_is_visible(IntPtr window);
    [DllImport("user32.dll")] static extern int standin_is_topmost(IntPtr window);

    static UIGameCenter Screen => UnityEngine.Object.FindObjectOfType<UIGameCenter>();

    static GameItem[] Items => Screen.GetComponentsInChildren<GameItem>(false);

    static string Selected => Items.Single(i => i.Selected).Data.name;

    /// <summary>
    /// A player scans the seat's QR code and pays minutes at the box (the game-hall stand-in's control calls).
    /// The device check refuses every stand-in seat: the seat is set to have passed it, and deviceValid sets it back.
    /// </summary>
    static string Login(int minutes, bool deviceValid = true)
    {
        string seat = GameHallTests.StartSeat();
        GameHallTests.Scan(seat, "o-" + seat);
        GameHallTests.Control("pay?machineId=" + seat);
        GameHallTests.PayCoins((byte)minutes);
        Assert.True(StandInHost.RunUntil(() => CommonModel.getInstance().SaveTime == minutes * 60, 5));
        typeof(CommonModel).GetProperty("IsDeviceValid").SetValue(CommonModel.getInstance(), deviceValid);
        return seat;
    }

    /// <summary>The stand-in game the kiosk started last (stubs/Game records its pid), or null once it has ended.</summary>
    static Process Game(Kiosk kiosk, int id = 1001)
    {
        string started = Path.Combine(kiosk.Folder, "D:", "Games", id.ToString(), "started.txt");
        if (!File.Exists(started))
        {
            return null;
        }
        int pid = int.Parse(File.ReadAllLines(started).Last().Split(' ')[0]);
        try
        {
            Process game = Process.GetProcessById(pid);
            return game.HasExited ? null : game;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    [Fact]
    public void StartShowsVersionTabsAndRecommendedGames()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1.5f, 0.05f);

        string screen = StandInHost.ScreenText();
        Assert.Contains("\"v1.0.9\"", screen);
        Assert.Contains("TextRemainsTime \"00:00:00\"", screen);
        Assert.Contains("微信扫码登录", screen);
        foreach (string tab in new[] { "推荐游戏", "角色扮演", "体育竞技", "休闲娱乐", "驾驶竞技", "格斗游戏", "冒险解密", "宝藏小馆" })
        {
            Assert.Contains(tab, screen);
        }
        Assert.DoesNotContain("恐怖游戏", screen);
        // 推荐:按sort排序,未下载的add游戏和隐藏类型的游戏除外
        Assert.Equal(new[] { "极速狂飙", "双人足球", "勇者传说", "开心消消乐" }, Items.Select(i => i.Data.name));
        Assert.Equal("极速狂飙", Selected);
        Assert.NotNull(Items[0].RawimgIcon.texture);
        Assert.Equal(1, standin_is_topmost(FindWindowW(null, Application.productName))); // 屏幕初始化后大厅置顶
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void BrowseMovesByAxesSwitchesTabsAndSelectsOnClick()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.05f);

        StandInHost.SetAxis("Horizontal", 1);
        StandInHost.RunSeconds(0.3f, 0.05f);
        Assert.Equal("双人足球", Selected);
        StandInHost.RunSeconds(0.2f, 0.05f);
        Assert.Equal("勇者传说", Selected); // 按住时每0.35秒移动一格
        StandInHost.SetAxis("Horizontal", 0);
        Assert.True(Items[1].tFlag.GetChild(0).gameObject.activeSelf); // 双人标记
        Assert.True(Items[2].tFlag.GetChild(1).gameObject.activeSelf); // 存档标记

        Assert.True(StandInHost.Click(Items[3].gameObject));
        StandInHost.RunFrames(2);
        Assert.Equal("开心消消乐", Selected);

        StandInHost.PressKey(KeyCode.Joystick1Button5);
        StandInHost.RunFrames(2);
        Assert.Equal(new[] { "勇者传说" }, Items.Select(i => i.Data.name));

        StandInHost.PressKey(KeyCode.Joystick1Button4);
        StandInHost.RunFrames(2);
        StandInHost.PressKey(KeyCode.Joystick1Button4);
        StandInHost.RunFrames(2);
        StandInHost.PressKey(KeyCode.Joystick1Button4);
        StandInHost.RunFrames(2);
        // 0 -> 8 -> 6: 隐藏的恐怖游戏页被跳过
        Assert.Equal("6", UnityEngine.Object.FindObjectsOfType<Toggle>().Single(t => t.isOn).name);

        // 新游戏安装后出现在它的页里,带NEW标记
        Directory.CreateDirectory(Path.Combine(kiosk.Folder, "D:", "Games", "1005"));
        File.WriteAllText(Path.Combine(kiosk.Folder, "D:", "Games", "1005", "FightKing.exe"), "");
        CommonModel.getInstance().UpdateModel(MessageTag.ADD_GAME);
        StandInHost.PressKey(KeyCode.Joystick1Button4);
        StandInHost.RunFrames(2);
        GameItem fresh = Items.Single();
        Assert.Equal("格斗之王", fresh.Data.name);
        Assert.True(fresh.transform.Find("NewFlag(Clone)").gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void LaunchIsRefusedWithoutPaidPlayerOrValidDeviceAndAGameRunsUntilItExits()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.05f);
        UIGameCenter screen = Screen;

        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.False(screen.GameInfo.activeSelf); // 未登录

        Login(10, deviceValid: false);
        Toggle[] tabs = UnityEngine.Object.FindObjectsOfType<Toggle>();
        tabs.Single(t => t.name == "5").isOn = true; // 格斗游戏页还没有游戏
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.False(screen.GameInfo.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
        tabs.Single(t => t.name == "0").isOn = true;
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.True(screen.GameInfo.activeSelf);
        Assert.Equal(1001, CommonModel.getInstance().SelectGameData.id);

        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.False(screen.GameLoading.activeSelf); // 设备未通过验证
        string started = Path.Combine(kiosk.Folder, "D:", "Games", "1001", "started.txt");
        Assert.False(File.Exists(started));

        typeof(CommonModel).GetProperty("IsDeviceValid").SetValue(CommonModel.getInstance(), true); // 设备验证通过之后
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.True(screen.GameLoading.activeSelf);
        Assert.False(screen.GameInfo.activeSelf);
        Assert.True(StandInHost.RunUntil(() => Game(kiosk) != null, 5));
        Assert.EndsWith(Path.Combine("D:", "Games", "1001"), File.ReadAllText(started).Trim()); // 工作目录为游戏所在目录

        IntPtr hall = FindWindowW(null, Application.productName);
        StandInHost.RunSeconds(8.5f, 0.05f); // 游戏的加载时间
        Assert.False(screen.GameLoading.activeSelf);
        Assert.Equal(0, standin_is_visible(hall));

        Game(kiosk).Kill();
        Assert.True(StandInHost.RunUntil(() => standin_is_visible(hall) == 1, 5));
        Assert.Null(CommonModel.getInstance().SelectGameData);
        Assert.Empty(StandInHost.Exceptions);
    }

    /// <summary>Starts the first recommended game as the player does: details, then start.</summary>
    static void Play()
    {
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.True(Screen.GameLoading.activeSelf);
    }

    [Fact]
    public void CloseGameMessageClosesTheRunningGame()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.05f);
        Login(10);
        Play();
        Assert.True(StandInHost.RunUntil(() => Game(kiosk) != null, 5));

        CommonModel.getInstance().UpdateModel(MessageTag.CLOSE_GAME); // 微码器按键短按
        StandInHost.RunSeconds(1f, 0.05f);
        Assert.False(Screen.GameLoading.activeSelf);
        Assert.True(StandInHost.RunUntil(() => Game(kiosk) == null, 3));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void RenewHelpOverlaysTheGameAndClosesWhenTimeIsAdded()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.05f);
        string seat = Login(3); // 少于续费提示的300秒
        Play();
        UIGameCenter screen = Screen;

        StandInHost.RunSeconds(20f, 0.1f); // 游戏开始(加载8秒)10秒后才提示
        Assert.True(screen.GameHelp.activeSelf);
        Assert.Equal(GameHelpMode.renew, CommonModel.getInstance().HelpMode);
        Assert.True(Camera.main.GetComponent<TransparencyCamera>().enabled);
        Assert.False(screen.transform.parent.GetComponent<Canvas>().enabled);
        Assert.False(screen.GameHelp.GetComponent<UIGameHelp>().goKeyDesc.activeSelf);

        GameHallTests.Control("pay?machineId=" + seat);
        GameHallTests.PayCoins(60); // 续费
        Assert.True(StandInHost.RunUntil(() => CommonModel.getInstance().SaveTime > 3000, 5));
        Assert.False(screen.GameHelp.activeSelf);
        Assert.False(Camera.main.GetComponent<TransparencyCamera>().enabled);
        Assert.True(screen.transform.parent.GetComponent<Canvas>().enabled);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void AutoShutdownTimeIsKeptAndItsTipShutsThePcDown()
    {
        string folder;
        using (var kiosk = new Kiosk())
        {
            folder = kiosk.Folder;
            DateTime soon = DateTime.Now.AddMinutes(2);
            CommonModel.getInstance().SetAutoShutdownTime(soon.Hour, soon.Minute);
        }
        using var again = new Kiosk(folder);
        Assert.True(CommonModel.getInstance().ShutdownTimeSetted); // 重启后从PlayerPrefs读回
        Login(10);
        StandInHost.RunSeconds(11f, 0.1f); // 每60秒检查一次,启动后第10秒首次
        Assert.True(Screen.GameShutdown.activeSelf);
        Assert.Matches("TextShutdown \"0[12]:[0-5][0-9]\"", StandInHost.ScreenText());

        // 时钟走到关机时间的那一刻
        typeof(CommonModel).GetProperty("ShutdownTime").SetValue(CommonModel.getInstance(), DateTime.Now.AddSeconds(-1));
        StandInHost.RunSeconds(1.5f, 0.1f);
        Assert.True(StandInHost.RunUntil(() => File.Exists(Path.Combine(folder, "shutdown.log")), 3));
        Assert.Equal("/s /t 2", File.ReadAllText(Path.Combine(folder, "shutdown.log")).Trim());
    }

    [Fact]
    public void IdleVideoPlaysAfter180SecondsWithoutPlayerAndAKeyDismissesIt()
    {
        using var kiosk = new Kiosk();
        GameIdleVideoPlayer idle = GameIdleVideoPlayer.Instance;
        StandInHost.RunSeconds(170f, 0.1f);
        Assert.False(idle.gameObject.activeSelf);
        StandInHost.RunSeconds(12f, 0.1f);
        Assert.True(idle.gameObject.activeSelf);
        Assert.Equal(1001, idle.PlayingGameId); // 待机视频的游戏
        Assert.Contains("1001.mp4", idle.GetComponent<UnityEngine.Video.VideoPlayer>().url);

        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.False(idle.gameObject.activeSelf);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void ProgramStartsItsGuardSendsHeartbeatsAndQuitsOnEscTwice()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "GameCenter"))
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        using Process kiosk = Process.Start(info);
        kiosk.StandardInput.Write("wait 5\nkey Escape\nwait 0.2\nkey Escape\nwait 10\n");
        kiosk.StandardInput.Flush();
        string output = kiosk.StandardOutput.ReadToEnd();
        Assert.True(kiosk.WaitForExit(20000));

        Assert.Contains("启动进程守卫,Pid:", output);
        Assert.Contains("进程守卫连接成功,已发送心跳", output);
        string log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "guard.log"));
        Assert.Contains("cmd=1 pid=" + kiosk.Id, log);
        Assert.Contains("TextVersion \"v1.0.9\"", output); // 退出时打印的画面
        int guard = int.Parse(System.Text.RegularExpressions.Regex.Match(output, "启动进程守卫,Pid:(\\d+)").Groups[1].Value);
        Assert.True(System.Threading.SpinWait.SpinUntil(() => !Process.GetProcesses().Any(p => p.Id == guard && !p.HasExited), 3000));
    }
}
