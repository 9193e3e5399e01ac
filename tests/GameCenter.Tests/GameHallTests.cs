using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using module.serialport;
using UnityEngine;
using Xunit;

/// <summary>Player session, billing, cloud saves and diagnostics against the game-hall stand-in (stubs/GameHall, HTTP and FTP).</summary>
public class GameHallTests
{
    /// <summary>The stand-in for the whole run: its ports are fixed. Its output lines are the requests it received.</summary>
    internal static readonly Lazy<(Process process, string data, BlockingCollection<string> lines)> hall = new Lazy<(Process, string, BlockingCollection<string>)>(() =>
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "GameHall.dll"); // the tests reference stubs/GameHall
        string data = Path.Combine(Path.GetTempPath(), "gamecenter-tests", "hall-" + Guid.NewGuid().ToString("N"));
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string a in new[] { dll, data, "--until-eof" }) info.ArgumentList.Add(a);
        for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(1000)) // 另一次测试运行占着这两个端口时,等它结束
        {
            var process = Process.Start(info);
            var lines = new BlockingCollection<string>();
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            string first = null;
            while (!lines.TryTake(out first, 100) && !process.HasExited) { }
            if (first?.StartsWith("ready") == true)
            {
                AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill(true);
                return (process, data, lines);
            }
            Assert.True(watch.Elapsed.TotalMinutes < 5, "GameHall did not start: " + first);
        }
    });
    static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false });
    static int seats = new System.Random().Next(10000, 90000);

    static CommonModel Model => CommonModel.getInstance();
    static UIGameCenter Screen => UnityEngine.Object.FindObjectOfType<UIGameCenter>();

    /// <summary>A control call to the stand-in (sign-in, logout, payment), as a phone or a test would make it.</summary>
    internal static void Control(string call) => http.GetStringAsync("http://www.gamehall.example/standin/" + call).Wait();

    /// <summary>
    /// A datagram from the payment box, handed to the box link's own handler as its reader does after decrypting
    /// (SerialPortModuleController.handleWeimaqiCMD): command, length, data, 16-bit checksum.
    /// </summary>
    internal static void Box(byte cmd, params byte[] data)
    {
        byte[] frame = new[] { cmd, (byte)data.Length }.Concat(data).Concat(new byte[2]).ToArray();
        BitConverter.GetBytes((ushort)frame.Take(frame.Length - 2).Sum(b => b)).CopyTo(frame, frame.Length - 2);
        typeof(SerialPortModuleController).GetMethod("handleWeimaqiCMD", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(SerialPortModuleController.getInstance(), new object[] { frame });
    }

    /// <summary>
    /// A kiosk whose payment box reported its QR code URL for a seat of its own; returns the seat's machineId.
    /// The device check (PayUrl) refuses every stand-in seat: tests of what lies behind it set it passed here.
    /// </summary>
    internal static string StartSeat(bool passDeviceCheck = true)
    {
        _ = hall.Value;
        string seat = "SIMH" + Interlocked.Increment(ref seats);
        StandInHost.RunSeconds(0.5f, 0.05f);
        Box(0x04, new byte[] { 0xFF }.Concat(Encoding.ASCII.GetBytes("https://pay.example/qr?device_name=" + seat)).ToArray());
        typeof(CommonModel).GetProperty("IsDeviceValid").SetValue(Model, passDeviceCheck);
        Assert.True(StandInHost.RunUntil(() => Model.QRCodeUrl != null, 10));
        return seat;
    }

    /// <summary>Runs game time quickly; after each frame the requests it sent are answered (up to a second), as they
    /// would be in the game time a seat takes, leaving only the long poll in flight.</summary>
    internal static void Skip(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.5f)
        {
            StandInHost.Step(0.5f);
            SpinWait.SpinUntil(() => StandInHost.WebRequestsInFlight <= 1, 1000);
        }
    }

    internal static string HallFile(params string[] parts) => Path.Combine(new[] { hall.Value.data }.Concat(parts).ToArray());

    /// <summary>The player scans the seat's QR code; waits until the kiosk has them on.</summary>
    internal static void Scan(string seat, string openid)
    {
        Control($"scan?machineId={seat}&nickname=玩家{openid}&openid={openid}");
        Assert.True(StandInHost.RunUntil(() => Model.User?.openid == openid, 10));
    }

    /// <summary>Coins paid at the box for the player on (05: payment confirmed; 85: delivered), as the box link hands them on.</summary>
    internal static void PayCoins(byte coins)
    {
        Box(0x05, coins, 0);
        Box(0x85, 1);
    }

    [Fact]
    public void QrLoginShowsThePlayerAndThePhoneOrTheUnpaidCountdownLogsOut()
    {
        using var kiosk = new Kiosk();
        string seat = StartSeat();
        Assert.True(StandInHost.RunUntil(() => Screen.QrCode.GetComponent<UnityEngine.UI.RawImage>().texture != null, 2));
        var texture = (Texture2D)Screen.QrCode.GetComponent<UnityEngine.UI.RawImage>().texture;
        byte[] rgb = new byte[texture.width * texture.height];
        for (int i = 0; i < rgb.Length; i++) rgb[i] = (byte)(texture.GetPixel(i % texture.width, i / texture.width).g * 255);
        var decoded = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(
            new ZXing.RGBLuminanceSource(rgb, texture.width, texture.height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8))));
        Assert.Equal("http://www.gamehall.example/standin/scan?machineId=" + seat, decoded.Text);

        Scan(seat, "o-" + seat + "a");
        Assert.True(StandInHost.RunUntil(() => Screen.RawimageHead.texture?.width == 8, 5)); // 头像已加载
        Assert.Equal("玩家o-" + seat + "a", Screen.TextPlayerName.text);
        Assert.True(Screen.GoPlayerInfo.activeSelf);
        Assert.True(Screen.TextLogoutCountdown.gameObject.activeSelf); // 未付费:175秒内完成支付

        Control("logout?machineId=" + seat); // 手机上退出
        Assert.True(StandInHost.RunUntil(() => Model.User == null, 10));
        Assert.True(Screen.GoLoginTip.activeSelf);

        Scan(seat, "o-" + seat + "b");
        Skip(172);
        Assert.NotNull(Model.User);
        Assert.True(StandInHost.RunUntil(() => Model.User == null, 10)); // 175秒后saveTime.action退出
        Assert.Contains(hall.Value.lines.ToArray(), l => l.Contains("weixin/saveTime.action?machineId=" + seat));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void PaidTimeIsBoughtAndSpentOnTheServerAndTheGameClosesAtZero()
    {
        using var kiosk = new Kiosk();
        string seat = StartSeat();
        Scan(seat, "o-" + seat);
        PayCoins(2);
        Assert.True(StandInHost.RunUntil(() => hall.Value.lines.ToArray().Any(l => l.Contains("buyGame.action?machineId=" + seat)), 5));
        StandInHost.RunSeconds(0.5f);
        Assert.Equal(0, Model.SaveTime); // 桩服务器:未付款不加时

        Control("pay?machineId=" + seat);
        PayCoins(2);
        Assert.True(StandInHost.RunUntil(() => Model.SaveTime == 120, 5));
        Assert.False(Screen.TextLogoutCountdown.gameObject.activeSelf);

        Skip(6);
        Assert.True(StandInHost.RunUntil(() => Model.User.saveTime == 115, 5)); // costTime.action: 服务器余115秒

        Launch(1001, "SpeedRacer.exe");
        Skip(125); // 8秒加载不计时
        Assert.True(StandInHost.RunUntil(() => Games("SpeedRacer.exe").Length == 0, 5));
        Assert.True(StandInHost.RunUntil(() => Model.User.saveTime == 0, 5));
        Assert.Contains(hall.Value.lines.ToArray(), l => l.Contains("costTime.action?machineId=" + seat + "&gameId=1001"));
        Assert.Empty(StandInHost.Exceptions);
    }

    /// <summary>The stand-in game's processes started by this kiosk (in its working folder).</summary>
    internal static Process[] Games(string exe) => Process.GetProcessesByName(exe)
        .Where(p => new DirectoryInfo($"/proc/{p.Id}/cwd").LinkTarget?.StartsWith(Directory.GetCurrentDirectory()) == true).ToArray();

    /// <summary>Starts the selected game with the Return key, as the player does on the details page.</summary>
    internal static void Launch(int gameId, string exe)
    {
        StandInHost.RunSeconds(1f, 0.05f); // 关闭游戏后的0.5秒冷却
        Model.SelectGame(LocalDataUtil.GetGameSettingById(gameId));
        StandInHost.PressKey(KeyCode.Return);
        StandInHost.RunFrames(2);
        Assert.True(StandInHost.RunUntil(() => Games(exe).Length == 1, 3));
    }

    [Fact]
    public void GameSavesGoUpAfterAGameAndAtLogoutAndComeBackAtTheNextLogin()
    {
        using var kiosk = new Kiosk();
        string seat = StartSeat(), player = "o-" + seat + "s", save = Path.Combine(kiosk.Folder, "D:", "Games", "1003", "save", "save.dat");
        string folder = HallFile("Game", "s", player);
        Scan(seat, player);
        Control("pay?machineId=" + seat);
        PayCoins(10);
        Assert.True(StandInHost.RunUntil(() => Model.SaveTime == 600, 5));

        Launch(1003, "HeroLegend.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(save));
        File.WriteAllText(save, "level 1"); // 游戏写存档
        Games("HeroLegend.exe").Single().Kill(); // 游戏退出
        Assert.True(StandInHost.RunUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1, 5)); // MKD新目录,STOR

        Launch(1003, "HeroLegend.exe");
        File.WriteAllText(save, "level 2");
        Control("logout?machineId=" + seat);
        string name = null; // 目录已存在(550)也照样上传
        Assert.True(StandInHost.RunUntil(() => (name = Directory.GetFiles(folder).Where(f => File.ReadAllText(f) == "level 2").Select(Path.GetFileName).SingleOrDefault()) != null, 5));
        Assert.StartsWith("1003_", name);
        Assert.True(StandInHost.RunUntil(() => hall.Value.lines.ToArray().Any(l => l.Contains($"addorupdate.action?machineId={seat}&") && l.EndsWith("&gameId=1003&saveName=" + name)), 5));
        Assert.Empty(Games("HeroLegend.exe"));

        Directory.Delete(Path.Combine(Application.persistentDataPath, "Game"), true);
        File.WriteAllText(save, "someone else's");
        Scan(seat, player);
        Assert.True(StandInHost.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "Game", name)), 5)); // 登录后预先下载
        Launch(1003, "HeroLegend.exe");
        Assert.Equal("level 2", File.ReadAllText(save));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void LogsVersionGameListAndRealNameSwitchReachTheServer()
    {
        using var kiosk = new Kiosk();
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(Application.consoleLogPath), "Player-prev.log"), "last run"); // 上次运行的日志
        string seat = StartSeat(false), version = HallFile("UpdateVersion", "version.json");
        Directory.CreateDirectory(Path.GetDirectoryName(version));
        File.WriteAllText(version, "{\"version\":\"1.0.9\"}");
        try
        {
            bool Uploaded(params string[] files) => StandInHost.RunUntil(() => files.All(f => Directory.GetFiles(HallFile(Path.GetDirectoryName(f)), Path.GetFileName(f)).Length == 1), 10);
            Box(0x04, 0x08, 0x03); // 远程拉取日志:3=当前和上次
            Assert.True(Uploaded($"Log/*@{seat}.log", $"Log/*@{seat}-prev.log"));
            HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.pay);
            Assert.True(Uploaded($"LogPay/*@{seat}.log"));
            HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.update_fail);
            Assert.True(Uploaded($"LogUpdate/fail-*@{seat}.log"));
            HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.download_game_fail);
            Assert.True(Uploaded($"LogUpdate/download-fail-*@{seat}.log"));
            Assert.Equal("last run", File.ReadAllText(Directory.GetFiles(HallFile("Log"), $"*@{seat}-prev.log").Single()));
            Assert.True(StandInHost.RunUntil(() => File.Exists(HallFile("LogVersion", "1.0.9", seat)), 5));
            Assert.Equal("1.0.9", File.ReadAllText(HallFile("LogVersion", "1.0.9", seat)));
            Assert.True(StandInHost.RunUntil(() => !PlayerRefUtils.GameListDirty, 5));
            Assert.Contains(hall.Value.lines.ToArray(), l => l.EndsWith($"gameidlist/add.action machineId={seat}&gameIdList=1001,1002,1003,1004,1006"));

            Box(0x04, 0x0D, 0x02); // 未成年验证开关:2=开启
            Assert.True(StandInHost.RunUntil(() => Model.AdultVerifyState == AdultVerifyType.Y, 5));
            Box(0x04, 0x0D, 0x01); // 1=查询
            Assert.True(StandInHost.RunUntil(() => Model.AdultVerifyState == AdultVerifyType.Y, 5));
            Assert.Contains(hall.Value.lines.ToArray(), l => l.Contains($"openRealNameCheck.action?machineId={seat}&isOpen=Q"));
        }
        finally
        {
            File.Delete(version);
        }
        Assert.Empty(StandInHost.Exceptions);
    }
}
