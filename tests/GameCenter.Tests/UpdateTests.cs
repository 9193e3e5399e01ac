using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Self-update, new-game download, deleting and hiding games, and USB install, against the file hosts of the game-hall stand-in.</summary>
public class UpdateTests
{
    const string Password = "gamecenter-standin"; // the archive password this build's code holds (NewGameUpdateUtil, UsbUpdateGame)

    /// <summary>The data folder of the game-hall stand-in that GameHallTests starts for the whole run (its ports are fixed).</summary>
    static string Hall => GameHallTests.hall.Value.data;

    /// <summary>Puts a file on the file hosts; it is removed when the test is done (other tests' kiosks read the same hosts).</summary>
    static void Serve(List<string> served, string path, object content)
    {
        string file = Path.Combine(Hall, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        if (content is byte[] bytes) File.WriteAllBytes(file, bytes); else File.WriteAllText(file, (string)content);
        served.Add(file);
    }

    static void Unserve(List<string> served) => served.ForEach(File.Delete);

    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A program the kiosk runs, placed in the seat's folder under the name the code looks for.</summary>
    static void Place(string folder, string name, string program = null) =>
        File.CreateSymbolicLink(Path.Combine(folder, name), Path.Combine(AppContext.BaseDirectory, program ?? name));

    static byte[] SevenZip(string folder, string archive, string volume, params string[] entries)
    {
        var info = new ProcessStartInfo("7z") { WorkingDirectory = folder, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string a in new[] { "a", "-p" + Password, archive }.Concat(volume == null ? new string[0] : new[] { "-v" + volume }).Concat(entries)) info.ArgumentList.Add(a);
        using Process p = Process.Start(info);
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return File.ReadAllBytes(Path.Combine(folder, volume == null ? archive : archive + ".001"));
    }

    /// <summary>
    /// Installs the program in a seat's folder as its own program folder: the program (GameCenter.*) and its data
    /// folder's version copied (the host finds its folder from them, an update replaces them), the rest linked from the test output.
    /// </summary>
    static void Install(string folder)
    {
        string program = AppContext.BaseDirectory, data = Path.Combine(folder, "GameCenter_Data");
        foreach (string entry in Directory.GetFileSystemEntries(program).Where(e => Path.GetFileName(e) != "GameCenter_Data"))
        {
            string name = Path.GetFileName(entry), target = Path.Combine(folder, name);
            if (name == "GameCenter" || name.StartsWith("GameCenter.")) File.Copy(entry, target);
            else if (File.Exists(entry)) File.CreateSymbolicLink(target, entry);
            else Directory.CreateSymbolicLink(target, entry);
        }
        Directory.CreateDirectory(data);
        foreach (string dir in new[] { "Resources", "StreamingAssets" }) Directory.CreateSymbolicLink(Path.Combine(data, dir), Path.Combine(program, "GameCenter_Data", dir));
        File.Copy(Path.Combine(program, "GameCenter_Data", "version.txt"), Path.Combine(data, "version.txt"));
    }

    /// <summary>The kiosk as its own process (the program of the test output, beside its Windows programs, unless given), in a seat's folder.</summary>
    static (Process process, BlockingCollection<string> lines) Start(string folder, string program = null)
    {
        var info = new ProcessStartInfo(program ?? Path.Combine(AppContext.BaseDirectory, "GameCenter"))
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        info.Environment["HOME"] = folder; // 更新下载缓存在"我的文档"下
        var lines = new BlockingCollection<string>();
        Process process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        return (process, lines);
    }

    static bool WaitFor(BlockingCollection<string> lines, string text, int seconds)
    {
        var timeout = new CancellationTokenSource(seconds * 1000);
        try { while (!lines.Take(timeout.Token).Contains(text)) { } return true; }
        catch (OperationCanceledException) { return false; }
    }

    [Fact]
    public void SelfUpdateDownloadsAndUnzipsChangedFilesHandsThemToTheUpdaterAndStartsAgain()
    {
        string folder = NewFolder(), program = NewFolder(), pack = NewFolder();
        Install(program); // 程序、数据目录和外部更新程序所在的安装目录,不是工作目录
        File.WriteAllText(Path.Combine(pack, "notice.txt"), "v1.0.10");
        ZipFile.CreateFromDirectory(pack, pack + ".zip");
        byte[] zip = File.ReadAllBytes(pack + ".zip");
        JArray hash = JArray.Parse(File.ReadAllText(Path.Combine(Host.AssetsPath(), "StreamingAssets", "hash.json")));
        hash.Add(JObject.FromObject(new UpdateFileConfig { relativePath = "Data/notice.txt", hash = "n1", size = zip.Length, zip = true }));
        hash.Add(JObject.FromObject(new UpdateFileConfig { relativePath = "GameCenter_Data/version.txt", hash = StringUtils.MD5Encrypt("1.0.10\n"), size = 7, zip = false }));
        var served = new List<string>();
        Serve(served, "UpdateVersion/version.json", "{\"version\":\"1.0.10\",\"force\":true}");
        Serve(served, "UpdateVersion/1.0.10/hash.json", hash.ToString());
        Serve(served, "UpdateVersion/1.0.10/Update/Data/notice.txt.zip", zip);
        Serve(served, "UpdateVersion/1.0.10/Update/GameCenter_Data/version.txt", "1.0.10\n");
        var (kiosk, lines) = Start(folder, Path.Combine(program, "GameCenter"));
        try
        {
            Assert.True(WaitFor(lines, "Update state:download", 15));
            Assert.True(WaitFor(lines, "Update state:unzip", 10));
            Assert.True(WaitFor(lines, "启动外部更新程序", 10));
            Assert.True(kiosk.WaitForExit(10000)); // 更新程序结束了大厅
            Assert.True(WaitFor(lines, "检查版本:已经是最新版本v1.0.10", 20)); // 再次启动的大厅是新版本
            Assert.Equal("v1.0.10", File.ReadAllText(Path.Combine(program, "Data", "notice.txt")));
            string cache = Path.Combine(folder, "Documents", "GameCenterUpdate", "1.0.10"); // "我的文档"下的更新缓存
            Assert.True(File.Exists(Path.Combine(cache, "Data", "notice.txt")));
            Assert.False(File.Exists(Path.Combine(cache, "7z.exe"))); // 未变化的文件不下载
        }
        finally
        {
            Unserve(served);
            kiosk.StandardInput.WriteLine("quit");
            kiosk.StandardInput.Flush();
            Assert.True(WaitFor(lines, "TextVersion \"v1.0.10\"", 10)); // 再次启动的大厅退出时打印的画面
        }
    }

    [Fact]
    public void PortSettingsMissingBesideTheProgramAreWrittenThereForTheNextStart()
    {
        string folder = NewFolder(), program = NewFolder();
        Install(program);
        File.Delete(Path.Combine(program, "port.json"));
        var (kiosk, lines) = Start(folder, Path.Combine(program, "GameCenter"));
        kiosk.StandardInput.WriteLine("quit");
        kiosk.StandardInput.Flush();
        Assert.True(kiosk.WaitForExit(20000));
        Assert.True(File.Exists(Path.Combine(program, "port.json"))); // 下次启动从程序目录读取
        Assert.False(File.Exists(Path.Combine(folder, "port.json")));
    }

    [Fact]
    public void SelfUpdateStopsWithAnErrorWhenADownloadedFileDoesNotMatchItsHash()
    {
        using var kiosk = new Kiosk();
        File.WriteAllText(Seat("GameCenter.exe"), ""); // 座位的安装目录即工作目录
        JArray hash = JArray.Parse(File.ReadAllText(Path.Combine(Host.AssetsPath(), "StreamingAssets", "hash.json")));
        hash.Add(JObject.FromObject(new UpdateFileConfig { relativePath = "Data/notice.txt", hash = StringUtils.MD5Encrypt("v1.0.11"), size = 7, zip = false }));
        var served = new List<string>();
        Serve(served, "UpdateVersion/version.json", "{\"version\":\"1.0.11\",\"useStandalongUpdater\":false}");
        Serve(served, "UpdateVersion/1.0.11/hash.json", hash.ToString());
        Serve(served, "UpdateVersion/1.0.11/Update/Data/notice.txt", "v1.0.10"); // 服务器上还是旧文件
        try
        {
            CheckUpdate.Instance.CheckAndUpdateVersion(UpdateMode.forceUpdate);
            Assert.True(StandInHost.RunUntil(() => UpdateUtil.Updating, 5));
            Assert.True(StandInHost.RunUntil(() => !UpdateUtil.Updating, 10));
        }
        finally
        {
            Unserve(served);
            string cache = UpdateUtil.GetDownloadLocalSaveDirectory("1.0.11");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
        }
        Assert.Equal("file hash mismatch:Data/notice.txt", CommonModel.getInstance().UpdateText);
        Assert.False(File.Exists(Seat("Data/notice.txt")));
    }

    static UIGameCenter Screen => UnityEngine.Object.FindObjectOfType<UIGameCenter>();

    static string[] Grid => Screen.GetComponentsInChildren<GameItem>(false).Select(i => i.Data.name).ToArray();

    static string Seat(string path) => Path.Combine(Directory.GetCurrentDirectory(), path);

    [Fact]
    public void NewGameIsDownloadedUnpackedRegisteredAndShownAndListedDeletesAreDeleted()
    {
        using var kiosk = new Kiosk();
        // 座位的安装目录即工作目录:GameCenter.exe 和 7z.exe 在代码查找的位置
        File.WriteAllText(Seat("GameCenter.exe"), "");
        Place(kiosk.Folder, "7z.exe");
        string pack = NewFolder();
        Directory.CreateDirectory(Path.Combine(pack, "1005"));
        File.WriteAllText(Path.Combine(pack, "1005", "FightKing.exe"), "fight");
        byte[] game = SevenZip(pack, "game.7z", null, "1005");
        var files = new Dictionary<string, byte[]> { ["game/game.7z"] = game, ["1005.reg"] = Encoding.UTF8.GetBytes("[HKEY_CURRENT_USER\\Software\\FightKing]"), ["res/1005.jpg"] = new byte[] { 0xFF, 0xD8, 1 } };
        var served = new List<string>();
        foreach (var f in files) Serve(served, "NewGame/1005/" + f.Key, f.Value);
        Serve(served, "NewGame/1005/files.json", JsonConvert.SerializeObject(new { files = files.Select(f => new FileItem { relativePath = f.Key, size = f.Value.Length }) }));
        var deletes = new List<int> { 1002 };
        Serve(served, "NewGame/games.json", JsonConvert.SerializeObject(new
        {
            enable = true, hash = StringUtils.MD5Encrypt(1005 * 99 + "" + game.Length * 9 + true), games = new[] { new { id = 1005, enable = true, size = game.Length } },
            deletes, hashDelete = StringUtils.MD5Encrypt("@" + 1002 * 999 + "$1"),
        }));
        try
        {
            StandInHost.RunSeconds(7.5f, 0.1f);
            Assert.False(NewGameUpdateUtil.Updating);
            Assert.True(StandInHost.RunUntil(() => NewGameUpdateUtil.Updating, 2));
            Assert.True(StandInHost.RunUntil(() => !NewGameUpdateUtil.Updating, 20));
        }
        finally { Unserve(served); }
        StandInHost.RunSeconds(2f, 0.1f);

        Assert.Equal("fight", File.ReadAllText(Seat("D:/Games/1005/FightKing.exe")));
        Assert.Equal(files["res/1005.jpg"], File.ReadAllBytes(Seat("D:/GameRes/1005.jpg")));
        Assert.Contains("[HKEY_CURRENT_USER\\Software\\FightKing]", File.ReadAllText(Seat("regedit.log")));
        Assert.False(Directory.Exists(Seat("D:/Cache/1005")));
        Assert.Contains(1005, PlayerRefUtils.GetDownloadedGames());
        Assert.False(NewGameUpdateUtil.GetDownloadProgress(out int id, out float progress));
        Assert.Equal((1005, 1f), (id, progress));
        Assert.Equal("download game finish", Screen.TextStatus.text);
        Assert.False(Directory.Exists(Seat("D:/Games/1002"))); // deletes
        Screen.ToggleRecomment.transform.parent.Find("5").GetComponent<UnityEngine.UI.Toggle>().isOn = true; // 格斗游戏
        StandInHost.RunFrames(2);
        Assert.Contains("格斗之王", Grid);
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void NewGameCheckThatFindsNothingToDownloadChecksAgainLater()
    {
        using var kiosk = new Kiosk();
        var served = new List<string>();
        Serve(served, "NewGame/games.json", JsonConvert.SerializeObject(new
        {
            enable = true, hash = StringUtils.MD5Encrypt(1005 * 99 + "" + 9 + true), games = new[] { new { id = 1005, enable = true, size = 1 } },
        }));
        int checks = 0, before = Checks();
        int Checks() => GameHallTests.hall.Value.lines.Count(l => l.EndsWith("games.example/NewGame/1005/files.json"));
        Time.fixedDeltaTime = 1f; // 快进几个小时(新的 Kiosk 恢复)
        try
        {
            // 启动8秒后一次,启动时的定时器(20~120分钟)一次,之后的定时器再一次;游戏的文件清单一直没有上传
            for (float end = Time.time + 4 * 3600 + 600; checks < 3 && Time.time < end; checks = Checks() - before)
            {
                StandInHost.RunSeconds(10f, 1f);
                Thread.Sleep(1);
            }
        }
        finally { Unserve(served); }
        Assert.Equal(3, checks);
    }

    [Fact]
    public void DeletedGamesLoseTheirFilesAndLeaveTheGridAndHiddenGamesAreStored()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.1f);
        Directory.CreateDirectory(Seat("D:/Cache/1002"));
        CommonModel.getInstance().DeleteGames(new List<int> { 1002 });
        Assert.Equal(new[] { "极速狂飙", "勇者传说", "开心消消乐" }, Grid);
        StandInHost.RunSeconds(3f, 0.1f);
        foreach (string path in new[] { "D:/GameRes/1002.jpg", "D:/GameRes/1002.mp4", "D:/Games/1002", "D:/Cache/1002" })
        {
            Assert.False(Path.Exists(Seat(path)), path);
        }
        Assert.True(File.Exists(Seat("D:/Games/1001/SpeedRacer.exe")));
        Assert.Empty(PlayerRefUtils.GetInvalidGames()); // 没有删除失败、待重试的游戏

        CommonModel.getInstance().HideGames(new List<int> { 1003 });
        Assert.Equal(new[] { 1003 }, PlayerRefUtils.GetHideGames());
        Assert.DoesNotContain("勇者传说", Grid);
        Assert.DoesNotContain("双人足球", Grid); // 删除后不在失效列表,但已没有安装
        Assert.Empty(StandInHost.Exceptions);

        using var again = new Kiosk(kiosk.Folder); // 重启后删除的游戏不再回来
        StandInHost.RunSeconds(1f, 0.1f);
        Assert.False(Path.Exists(Seat("D:/Games/1002")));
        Assert.Equal(new[] { "极速狂飙", "开心消消乐" }, Grid);
    }

    [Fact]
    public void DeletingAGameWhoseTablePathsUseBackslashesDeletesOnlyItsFolder()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1f, 0.1f);
        List<lo.GameSetting> games = LocalDataUtil.GetAllGameSetting();
        games.ForEach(g => g.exe = g.exe.Replace('/', '\\')); // 表格里是 Windows 的路径
        try
        {
            CommonModel.getInstance().DeleteGames(new List<int> { 1002 });
            StandInHost.RunSeconds(3f, 0.1f);
        }
        finally { games.ForEach(g => g.exe = g.exe.Replace('\\', '/')); } // 表格在测试之间保留
        Assert.False(Path.Exists(Seat("D:/Games/1002")));
        Assert.True(File.Exists(Seat("D:/Games/1001/SpeedRacer.exe")));
    }

    [Fact]
    public void UsbDriveWithTheFlagFileInstallsTheTablesNewGamesFromItsCache()
    {
        string folder = NewFolder(), usb = NewFolder(), drive = NewFolder(), pack = NewFolder();
        string cache = Path.Combine(usb, "Cache", "1005");
        Directory.CreateDirectory(Path.Combine(cache, "game"));
        Directory.CreateDirectory(Path.Combine(cache, "res"));
        Directory.CreateDirectory(Path.Combine(pack, "1005"));
        File.WriteAllText(Path.Combine(pack, "1005", "FightKing.exe"), "fight");
        File.WriteAllBytes(Path.Combine(cache, "game", "game.7z.001"), SevenZip(pack, "game.7z", "1m", "1005"));
        File.WriteAllText(Path.Combine(cache, "1005.reg"), "[HKEY_CURRENT_USER\\Software\\FightKing]");
        File.WriteAllBytes(Path.Combine(cache, "res", "1005.jpg"), new byte[] { 0xFF, 0xD8, 2 });
        File.WriteAllText(Path.Combine(usb, "raltedorgameupdate"), "");
        // U盘:把文件夹挂载为一个驱动器(Directory.GetLogicalDrives 列出的挂载点)
        Assert.True(Process.Start("mount", new[] { "--bind", usb, drive }).WaitForExitAsync().Wait(5000));
        var (kiosk, lines) = Start(folder);
        try
        {
            Assert.True(WaitFor(lines, "全部游戏已更新完成", 40));
            Assert.Equal("fight", File.ReadAllText(Path.Combine(folder, "D:/Games/1005/FightKing.exe")));
            Assert.Equal("1005", File.ReadAllText(Path.Combine(folder, "D:/Games/1005/updated_flag")));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 2 }, File.ReadAllBytes(Path.Combine(folder, "D:/GameRes/1005.jpg")));
            Assert.Contains("FightKing", File.ReadAllText(Path.Combine(folder, "regedit.log")));
            kiosk.StandardInput.Write("key Joystick1Button4\nwait 0.2\nkey Joystick1Button4\nwait 0.2\nkey Joystick1Button4\nwait 0.2\nscreen\n");
            kiosk.StandardInput.Flush();
            Assert.True(WaitFor(lines, "TextName \"格斗之王\"", 5)); // 装好的游戏出现在格斗游戏页
        }
        finally
        {
            kiosk.StandardInput.WriteLine("quit");
            kiosk.StandardInput.Flush();
            kiosk.WaitForExit(10000);
            Process.Start("umount", new[] { drive }).WaitForExit();
        }
    }

    [Fact]
    public void UsbInstallCreatesTheGameResFolderAndLeavesAGameWhoseUnpackFailedNotUpdated()
    {
        string folder = NewFolder(), usb = NewFolder(), drive = NewFolder(), pack = NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "data")); // 已有数据的座位,D:/GameRes 还没有
        string cache = Path.Combine(usb, "Cache", "1005");
        Directory.CreateDirectory(Path.Combine(cache, "game"));
        Directory.CreateDirectory(Path.Combine(usb, "Cache", "GameRes"));
        Directory.CreateDirectory(Path.Combine(pack, "1005"));
        File.WriteAllText(Path.Combine(pack, "1005", "FightKing.exe"), "fight");
        byte[] data = new byte[20000];
        new System.Random(1).NextBytes(data);
        File.WriteAllBytes(Path.Combine(pack, "1005", "data.bin"), data);
        byte[] game = SevenZip(pack, "game.7z", "1m", "-ms=off", "1005/FightKing.exe", "1005/data.bin");
        game[10000] ^= 0xFF; // 压缩包损坏:游戏程序能解出,数据文件出错
        File.WriteAllBytes(Path.Combine(cache, "game", "game.7z.001"), game);
        File.WriteAllBytes(Path.Combine(usb, "Cache", "GameRes", "1005.jpg"), new byte[] { 0xFF, 0xD8, 3 });
        File.WriteAllText(Path.Combine(usb, "raltedorgameupdate"), "");
        Assert.True(Process.Start("mount", new[] { "--bind", usb, drive }).WaitForExitAsync().Wait(5000));
        var (kiosk, lines) = Start(folder);
        try
        {
            Assert.True(WaitFor(lines, "全部游戏已更新完成", 40));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 3 }, File.ReadAllBytes(Path.Combine(folder, "D:/GameRes/1005.jpg")));
            Assert.True(File.Exists(Path.Combine(folder, "D:/Games/1005/FightKing.exe")));
            Assert.False(File.Exists(Path.Combine(folder, "D:/Games/1005/updated_flag"))); // 下次插入U盘时重新解压
        }
        finally
        {
            kiosk.StandardInput.WriteLine("quit");
            kiosk.StandardInput.Flush();
            kiosk.WaitForExit(10000);
            Process.Start("umount", new[] { drive }).WaitForExit();
        }
    }

    [Fact]
    public void RemoteQueryOnAnotherDomainReplacesTheWholeHostAndFindsNoNewerVersion()
    {
        using var kiosk = new Kiosk();
        var served = new List<string>();
        Serve(served, "UpdateVersion/version.json", "{\"version\":\"1.0.9\",\"enableUsbDetect\":false}");
        try
        {
            CheckUpdate.Instance.CheckAndUpdateVersion(UpdateMode.checkOnly, "127.0.0.1");
            Assert.Equal("http://127.0.0.1/", CheckUpdate.Instance.BaseHttpUrl);
            Assert.Equal("ftp://127.0.0.1/", CheckUpdate.Instance.BaseFtpUrl);
            Assert.True(StandInHost.RunUntil(() => CheckUpdate.Instance.NewVersion != null, 5));
        }
        finally { Unserve(served); }
        Assert.Equal("1.0.9", CheckUpdate.Instance.NewVersion);
        Assert.Equal(0, CheckUpdate.Instance.NewVersionSize);
        Assert.False(CheckUpdate.Instance.EnableUsbDetect);
        Assert.False(UpdateUtil.Updating);
    }
}
