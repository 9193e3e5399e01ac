/*
 * Downloads a game's package files into a per-game cache folder, then installs them by copying
 * cover and video files, importing a registry file and extracting archives with an external
 * 7z.exe. DoUpdateGame queues the files and starts a repeating timer. Each TimerUpdateHandler tick
 * pauses while a user is logged in or the lobby updater is running; otherwise it drives the
 * downloads or watches the extraction. The 7z process callbacks only set static fields, and the
 * next timer tick reads them and raises the events. All state is static and shared, so a new
 * DoUpdateGame call resets the queues of any update already in progress.
 */
using System;
using System.IO;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine;
using common;
using lo;
using System.Text.RegularExpressions;

public class NewGameUpdateUtil
{
    /// <summary>
    /// Extraction phase, set by DoUnzipGame and the 7z exit handlers and read by the timer tick.
    /// </summary>
    private enum UnzipState
    {
        none, unziping, replace, error, finish
    }
    /// <summary>
    /// Root of the download caches; each game gets a subfolder named by its id, for example
    /// D:/Cache/42.
    /// </summary>
    public const string CacheTempPath = "D:/Cache";
    /// <summary>
    /// Destination of the cover and video files that DoCopyRes copies, named &lt;gameId&gt;.jpg and
    /// &lt;gameId&gt;.mp4.
    /// </summary>
    public const string GameResPath = "D:/GameRes";
    /// <summary>
    /// Relative path of the optional archive that is extracted beside the game's appData folder
    /// before the game archive.
    /// </summary>
    public const string GameAppDataZipName = "appData.7z";
    /// <summary>
    /// Matched as a prefix by GetLoadedGameZipFilePath, so split volumes such as game/game.7z.002
    /// also match.
    /// </summary>
    public const string GameZipFileName = "game/game.7z";
    public const string GameResPackFolderName = "res";
    public const string GamePackFileListName = "files.json";
    /// <summary>
    /// URL segment under BaseHttpUrl; the files of game 42 are fetched from
    /// &lt;BaseHttpUrl&gt;/NewGame/42/&lt;relativePath&gt;.
    /// </summary>
    public const string GamePackAllGamesFolder = "NewGame";
    public const string GamePackAllGamesName = "games.json";
    public const string GameThumbType = ".jpg";
    public const string GameVideoType = ".mp4";
    /// <summary>
    /// Limit on concurrent downloads, checked in CheckDownloadState.
    /// </summary>
    private const int MAX_LOADING_THREAD = 3;
    /// <summary>
    /// Sum of FileItem.size over the queued files. It is the denominator of DownloadProgress, and
    /// GetDownloadProgressText checks it for zero.
    /// </summary>
    private static long DownloadTotalBytes = 0;
    private static float DownloadProgress = 0f;
    private static UpdateState CurrentUpdateState = UpdateState.none;
    /// <summary>
    /// Files move from waiting to loading when Load is called, and to loaded once done; a failed
    /// file stays in loading while it is retried.
    /// </summary>
    private static List<DownloadFile> LoadWaitingFiles = new List<DownloadFile>();
    private static List<DownloadFile> LoadingFiles = new List<DownloadFile>();
    private static List<DownloadFile> LoadedFiles = new List<DownloadFile>();
    /// <summary>
    /// TimerUtils handle; a nonzero value means the timer is registered, which is what Updating
    /// reports.
    /// </summary>
    private static int TimerId = 0;

    private static UnzipState UnzipCurrentState = UnzipState.none;
    /// <summary>
    /// Message passed to onUpdateError; it is set when a download runs out of retries.
    /// </summary>
    private static string Error = null;

    private const string ZIP_EXTENSION = ".zip";

    /// <summary>
    /// Set by Unzip to the folder found by GetWorkingDirectory.
    /// </summary>
    private static string UpdateWorkingDirectory = null;
    /// <summary>
    /// These three fields are written by OnUnzipOutput on the 7z output thread and consumed by the
    /// timer tick, which forwards them only while the dirty flag is set.
    /// </summary>
    private static bool UpdateProgressDirty = false;
    private static int UpdateCurrent = 0;
    private static int UpdateTotal = 0;

    //下载进度和已下载字节数
    public static Action<float, ulong> onDownloadProgress;

    //解压进度
    public static Action<int, int> onUpdateProgress;

    /// <summary>
    /// Receives the error message; by the time it fires the timer has already been removed.
    /// </summary>
    public static Action<string> onUpdateError;

    /// <summary>
    /// Raised on every state change made through InvokeUpdateState.
    /// </summary>
    public static Action<UpdateState> onUpdateState;
    private static int GameId;

    /// <summary>
    /// True from DoUpdateGame until completion or an error removes the timer.
    /// </summary>
    public static bool Updating
    {
        get
        {
            return TimerId > 0;
        }
    }

    /// <summary>
    /// The running 7z process. Only one exists at a time, because the appData exit handler starts
    /// the game extraction only after its own process exits.
    /// </summary>
    private static System.Diagnostics.Process zipProcess;

    /// <summary>
    /// Matches 7z progress lines produced by -bsp1, such as "37% 5 - file", and captures the
    /// percentage digits.
    /// </summary>
    private static Regex UnzipProgressReg = new Regex(@"^(\d{1,3})%", RegexOptions.IgnoreCase);

    /// <summary>
    /// Resets the shared download state, queues one DownloadFile per item and starts the timer. No
    /// transfer begins here; the first tick starts them. For example, items of 100 and 300 bytes
    /// give a DownloadTotalBytes of 400.
    /// </summary>
    public static void DoUpdateGame(int gameId, List<FileItem> updateFileList)
    {
        LoadWaitingFiles.Clear();
        LoadingFiles.Clear();
        LoadedFiles.Clear();
        GameId = gameId;
        IsError = false;
        DownloadProgress = 0;
        DownloadTotalBytes = 0;

        string localSaveDirectory = GetDownloadLocalSaveDirectory();
        // Game base URL; each DownloadFile appends its relative path to it.
        string gameUrl = Path.Combine(CheckUpdate.Instance.BaseHttpUrl, GamePackAllGamesFolder, gameId.ToString());
        if (!Directory.Exists(localSaveDirectory))
        {
            Directory.CreateDirectory(localSaveDirectory);
        }
        foreach (var fileItem in updateFileList)
        {
            DownloadTotalBytes += fileItem.size;
            LoadWaitingFiles.Add(new DownloadFile(fileItem, gameUrl));
        }
        // Sets CurrentUpdateState to download before the timer exists, so the first tick enters
        // the download branch.
        InvokeUpdateState(UpdateState.download);
        AddTimer();
    }

    /// <summary>
    /// Returns the last computed fraction and whether an update is running. gameId stays the last
    /// game passed to DoUpdateGame even after that update ends.
    /// </summary>
    public static bool GetDownloadProgress(out int gameId, out float progress)
    {
        gameId = GameId;
        progress = DownloadProgress;
        return Updating;
    }

    /// <summary>
    /// 添加定时器
    /// </summary>
    private static void AddTimer()
    {
        if (TimerId == 0)
        {
            // The TimerId guard keeps repeated calls from registering a second timer.
            TimerId = TimerUtils.getInstance().setCountdown(int.MaxValue, null, TimerUpdateHandler, 0.1f, 1);
        }
    }

    /// <summary>
    /// 移除定时器
    /// </summary>
    private static void RemoveTimer()
    {
        if (TimerId > 0)
        {
            TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }

    public static bool Pausing { get; private set; }

    /// <summary>
    /// Each tick either records a pause, advances the downloads, or turns the extraction state into
    /// events. Pausing only skips the tick; queued and active downloads are kept.
    /// </summary>
    private static void TimerUpdateHandler(float remainSeconds)
    {
        if (null != CommonModel.getInstance().User)
        {
            if (!Pausing)
            {
                Pausing = true;
                Log.Instance.Info("Download NewGame:由于玩家登录,暂停下载新游戏");
            }
            return;
        }
        // The lobby updater takes precedence, so game downloads wait until UpdateUtil finishes.
        if (UpdateUtil.Updating)
        {
            if (!Pausing)
            {
                Pausing = true;
                Log.Instance.Info("Download NewGame:由于游戏大厅更新,暂停下载新游戏");
            }
            return;
        }
        // Pausing is logged once per transition rather than on every skipped tick.
        if (Pausing)
        {
            Pausing = false;
            Log.Instance.Info("Download NewGame:恢复空闲,继续下载新游戏");
        }
        switch (CurrentUpdateState)
        {
            case UpdateState.download:
                CheckDownloadState();
                UpdateDownloadProgress();
                break;
            case UpdateState.unzip:
                // Progress is forwarded only when OnUnzipOutput has parsed a new percentage since
                // the last tick.
                if (UpdateProgressDirty)
                {
                    UpdateProgressDirty = false;
                    InvokeUpdateProgress(UpdateCurrent, UpdateTotal);
                }
                switch (UnzipCurrentState)
                {
                    // InvokeUpdateError removes the timer, so this branch fires once.
                    case UnzipState.error:
                        InvokeUpdateError(Error);
                        break;
                    case UnzipState.replace:
                        InvokeUpdateState(UpdateState.update);
                        break;
                    // Records the game and deletes the cache before raising complete, so listeners
                    // already see it in the downloaded list.
                    case UnzipState.finish:
                        UnzipFinish();
                        InvokeUpdateState(UpdateState.complete);
                        RemoveTimer();
                        break;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each tick does three things in order: poll the active downloads, start at most one waiting
    /// file, and hand over to extraction once both lists are empty.
    /// </summary>
    private static void CheckDownloadState()
    {
        /*
         检查已加载完毕的文件
         */
        if (LoadingFiles.Count > 0)
        {
            // The i-- after RemoveAt keeps the loop from skipping the element that slides into
            // slot i.
            for (int i = 0; i < LoadingFiles.Count; i++)
            {
                var downloadFile = LoadingFiles[i];
                downloadFile.Update();
                if (downloadFile.isDone)
                {
                    LoadingFiles.RemoveAt(i--);
                    LoadedFiles.Add(downloadFile);
                }
                else if (downloadFile.isError)
                {
                    // Retry returns false once the retry budget is used up. The failed file stays
                    // in LoadingFiles, and the error stops the timer.
                    if (!downloadFile.Retry())
                    {
                        Error = downloadFile.Error;
                        InvokeUpdateError(Error);
                    }
                }
            }
        }

        /*
         检查是否有新文件需要加载，最多3个并行加载
         */
        if (LoadingFiles.Count < MAX_LOADING_THREAD && LoadWaitingFiles.Count > 0)
        {
            // Only one file starts per tick, so filling all three slots takes three ticks.
            var downloadFile = LoadWaitingFiles[0];
            LoadWaitingFiles.RemoveAt(0);
            LoadingFiles.Add(downloadFile);
            // Load may mark the file done at once when a full-size copy is already on disk; the
            // next tick then moves it to LoadedFiles.
            downloadFile.Load();
        }

        /*
         所有文件加载完毕
         */
        if (LoadingFiles.Count == 0 && LoadWaitingFiles.Count == 0)
        {
            // Unzip changes CurrentUpdateState to unzip, so this point is reached once. With an
            // empty file list it is reached on the first tick.
            Debug.Log("Download finish");
            Unzip();
        }
    }

    /// <summary>
    /// Finished files count their full size and active files count their received bytes, including
    /// any resumed part. Example: 400 total, one 100-byte file loaded and 150 bytes in flight give
    /// 250/400 = 0.625. The event fires only when the value changes.
    /// </summary>
    private static void UpdateDownloadProgress()
    {
        long downloadedBytes = 0;
        foreach (var downFile in LoadedFiles)
        {
            downloadedBytes += downFile.TotalBytes;
        }

        foreach (var downFile in LoadingFiles)
        {
            downloadedBytes += downFile.DownloadedBytes;
        }
        float curDownloadProgress = (downloadedBytes * 1f) / DownloadTotalBytes;
        if (curDownloadProgress != DownloadProgress)
        {
            DownloadProgress = curDownloadProgress;
            InvokeDownloadProgress(curDownloadProgress, (ulong)downloadedBytes);
        }
    }

    /// <summary>
    /// 返回下载的文件储存目录
    /// </summary>
    public static string GetDownloadLocalSaveDirectory(int gameId = 0)
    {
        return Path.Combine(CacheTempPath, gameId > 0 ? gameId.ToString() : GameId.ToString());
    }

    /// <summary>
    /// 返回单个文件的本地存储路径
    /// </summary>
    private static string GetDownloadFileLocalPath(FileItem file)
    {
        return Path.Combine(GetDownloadLocalSaveDirectory(), file.relativePath);
    }

    /// <summary>
    /// Returns the folder that contains the archive.
    /// </summary>
    private static string GetUnzipOutputDirectory(string zipFile)
    {
        return Path.Combine(
            Path.GetDirectoryName(zipFile)
        );
    }

    /// <summary>
    /// 返回程序启动Dir
    /// </summary>
    private static string GetWorkingDirectory()
    {
        var exeName = Application.productName;
        var currentDir = Environment.CurrentDirectory;
        var exePath = Path.Combine(currentDir, exeName + ".exe");
        if (File.Exists(exePath))
        {
            return currentDir;
        }
        else
        {
            exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            if (File.Exists(exePath))
            {
                return Path.GetDirectoryName(exePath);
            }
        }
        return null;
    }

    /// <summary>
    /// Copies the resources, then starts the registry import without waiting for it. It extracts
    /// appData first when that applies, and that extraction's exit handler chains into the game
    /// extraction; otherwise the game is extracted directly.
    /// </summary>
    private static void Unzip()
    {
        InvokeUpdateState(UpdateState.unzip);
        UpdateWorkingDirectory = GetWorkingDirectory();
        UnzipCurrentState = UnzipState.unziping;
        DoCopyRes();//拷贝封面
        DoExecuteReg();
        if (!DoUnzipAppData())
        {
            DoUnzipGame();
        }
    }

    /// <summary>
    /// Runs on the timer tick after a successful extraction. It registers the game as downloaded
    /// and deletes the whole cache folder, archives included; a failed delete is ignored and
    /// completion still proceeds.
    /// </summary>
    private static void UnzipFinish()
    {
        PlayerRefUtils.AddDownloadedGame(GameId);
        PlayerRefUtils.GameListDirty = true;
        Log.Instance.Info(string.Format("游戏{0}下载更新完成", GameId));
        //删除zip缓存
        var cacheDir = GetDownloadLocalSaveDirectory();
        try
        {
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Imports &lt;cache&gt;/&lt;gameId&gt;.reg silently with regedit /s when the file was
    /// downloaded. The process runs on its own and is disposed in onRegExit.
    /// </summary>
    private static void DoExecuteReg()
    {
        var regPath = Path.Combine(GetDownloadLocalSaveDirectory(), GameId.ToString() + ".reg");
        // Separators are normalised because the path is passed as a command-line argument.
        regPath = regPath.Replace('/', Path.DirectorySeparatorChar);
        if (File.Exists(regPath))
        {
            var param = new System.Diagnostics.ProcessStartInfo
            {
                FileName = @"C:\Windows\SysWOW64\regedit.exe",
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = "/s " + regPath
            };
            var process = new System.Diagnostics.Process()
            {
                EnableRaisingEvents = true,
                StartInfo = param,
            };
            process.Exited += onRegExit;
            process.Start();
        }
    }

    /// <summary>
    /// Unhooks and disposes the regedit process once it exits.
    /// </summary>
    private static void onRegExit(object sender, EventArgs e)
    {
        var process = (System.Diagnostics.Process)sender;
        process.Exited -= onRegExit;
        process.Dispose();
        Log.Instance.Info("注册表写入完成");
    }

    /// <summary>
    /// Returns true only when it has started an extraction. That happens only if appData.7z was
    /// downloaded and the game's configured appData folder does not yet exist. The output goes to
    /// the parent of that folder.
    /// </summary>
    private static bool DoUnzipAppData()
    {
        var loadedAppDataZipFilePath = GetLoadedAppDataZipFilePath();
        if (!string.IsNullOrEmpty(loadedAppDataZipFilePath))
        {
            var gameSetting = LocalDataUtil.GetGameSettingById(GameId);
            if (!Directory.Exists(gameSetting.appData))
            {
                var directoryInfo = new DirectoryInfo(gameSetting.appData);
                DoUnzipFile(loadedAppDataZipFilePath, directoryInfo.Parent.FullName, OnUnzipAppDataExit);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Strips newlines and surrounding whitespace from the configured exe path and converts
    /// backslashes. It asks CheckUpdate for the game folder and extracts into that folder's parent.
    /// When no game archive was downloaded it sets the error state, which the next tick reports.
    /// </summary>
    private static void DoUnzipGame()
    {

        var loadedGameZipFilePath = GetLoadedGameZipFilePath();
        Regex rg = new Regex(@"\n", RegexOptions.IgnoreCase);

        if (!string.IsNullOrEmpty(loadedGameZipFilePath))
        {
            var gameSetting = LocalDataUtil.GetGameSettingById(GameId);
            var exePath = rg.Replace(gameSetting.exe.Trim(), "").Replace("\\", "/");
            var folder = CheckUpdate.Instance.GetGameFolder(gameSetting.id, exePath);
            var directoryInfo = new DirectoryInfo(folder);
            DoUnzipFile(loadedGameZipFilePath, directoryInfo.Parent.FullName, OnUnzipGameExit);
        }
        else
        {
            Log.Instance.Info("解压失败,游戏压缩包不存在");
            UnzipCurrentState = UnzipState.error;
        }
    }

    /// <summary>
    /// Copies &lt;cache&gt;/res/&lt;id&gt;.jpg and .mp4 into GameResPath, overwriting older copies.
    /// A missing file or a failed copy is only logged and does not stop the update.
    /// </summary>
    private static void DoCopyRes()
    {
        var gameSetting = LocalDataUtil.GetGameSettingById(GameId);
        var cacheBaseDir = GetDownloadLocalSaveDirectory(0);
        var gameCoverFilePath = Path.Combine(cacheBaseDir, GameResPackFolderName, gameSetting.id + GameThumbType);
        var gameVideoFilePath = Path.Combine(cacheBaseDir, GameResPackFolderName, gameSetting.id + GameVideoType);
        var gameCoverOutputPath = Path.Combine(GameResPath, gameSetting.id + GameThumbType);
        var gameVideoOutputPath = Path.Combine(GameResPath, gameSetting.id + GameVideoType);
        var gameResDir = Path.GetDirectoryName(gameCoverOutputPath);
        if (!Directory.Exists(gameResDir))
        {
            Directory.CreateDirectory(gameResDir);
        }
        if (File.Exists(gameCoverFilePath))
        {
            Log.Instance.Info("拷贝游戏图片:" + gameCoverOutputPath);
            try
            {
                File.Copy(gameCoverFilePath, gameCoverOutputPath, true);
            }
            catch (Exception ex)
            {
                Log.Instance.Info(ex.Message);
            }
        }
        else
        {
            Log.Instance.Info("游戏图片不存在:" + gameCoverOutputPath);
        }
        if (File.Exists(gameVideoFilePath))
        {
            Log.Instance.Info("拷贝游戏视频:" + gameVideoOutputPath);
            try
            {
                File.Copy(gameVideoFilePath, gameVideoOutputPath, true);
            }
            catch (Exception ex)
            {
                Log.Instance.Info(ex.Message);
            }
        }
        else
        {
            Log.Instance.Info("游戏视频不存在:" + gameVideoFilePath);
        }
    }

    /// <summary>
    /// 解压文件
    /// </summary>
    private static void DoUnzipFile(string zipFilePath, string outputFolder, EventHandler onExit)
    {
        var workingDir = GetWorkingDirectory();
        var param = new System.Diagnostics.ProcessStartInfo
        {

            FileName = Path.Combine(workingDir, "7z.exe"),
            UseShellExecute = false,
            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Arguments = string.Format("x \"{0}\" \"-o{1}/\" -y -bb0 -bsp1 -aoa -pgamecenter-standin", zipFilePath, outputFolder)
        };
        zipProcess = new System.Diagnostics.Process();
        zipProcess.StartInfo = param;
        zipProcess.EnableRaisingEvents = true;
        zipProcess.OutputDataReceived += OnUnzipOutput;
        zipProcess.ErrorDataReceived += OnUnzipError;
        zipProcess.Exited += onExit;
        zipProcess.Start();
        zipProcess.BeginOutputReadLine();
        zipProcess.BeginErrorReadLine();
        Log.Instance.Info("解压游戏文件:" + zipFilePath);
    }

    /// <summary>
    /// Runs on a process event thread. The game extraction is started whatever the exit code is,
    /// and any stderr output seen here still counts in IsError afterwards.
    /// </summary>
    private static void OnUnzipAppDataExit(object sender, EventArgs e)
    {
        Log.Instance.Info("unzip appData exit:" + zipProcess.ExitCode);
        zipProcess.OutputDataReceived -= OnUnzipOutput;
        zipProcess.ErrorDataReceived -= OnUnzipError;
        try
        {
            zipProcess.Dispose();
        }
        catch (Exception ex)
        {

        }
        zipProcess = null;
        DoUnzipGame();
    }

    /// <summary>
    /// Stderr output from either extraction turns the result into the error state; the next timer
    /// tick raises the event.
    /// </summary>
    private static void OnUnzipGameExit(object sender, EventArgs e)
    {
        Log.Instance.Info("unzip game exit:" + zipProcess.ExitCode);
        zipProcess.OutputDataReceived -= OnUnzipOutput;
        zipProcess.ErrorDataReceived -= OnUnzipError;
        try
        {
            zipProcess.Dispose();
        }
        catch (Exception ex)
        {

        }
        zipProcess = null;
        if (IsError)
        {
            UnzipCurrentState = UnzipState.error;
        }
        else
        {
            UnzipCurrentState = UnzipState.finish;
        }
    }

    /// <summary>
    /// Set by any non-empty stderr line from 7z; reset only by DoUpdateGame.
    /// </summary>
    private static bool IsError = false;
    private static void OnUnzipError(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data)) return;
        IsError = true;
        Log.Instance.Info(e.Data);
    }

    /// <summary>
    /// Example: "  37% 5 - a.dll" is trimmed to "37% 5 - a.dll", which gives UpdateCurrent 37 and
    /// UpdateTotal 100.
    /// </summary>
    private static void OnUnzipOutput(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data)) return;
        Match match = UnzipProgressReg.Match(e.Data.Trim());
        if (match.Success)
        {
            UpdateProgressDirty = true;
            UpdateCurrent = int.Parse(match.Groups[1].Value);
            UpdateTotal = 100;
        }
    }

    /// <summary>
    /// 返回appData压缩包文件路径
    /// </summary>
    private static string GetLoadedAppDataZipFilePath()
    {
        var saveDir = GetDownloadLocalSaveDirectory(0);
        foreach (var downFile in LoadedFiles)
        {
            var loadedFileRelativePath = downFile.config.relativePath;
            if (loadedFileRelativePath == GameAppDataZipName)
            {
                var loadedFileLocalPath = Path.Combine(saveDir, loadedFileRelativePath);
                if (File.Exists(loadedFileLocalPath))
                {
                    return loadedFileLocalPath;
                }
                else
                {
                    return null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 返回游戏压缩包文件路径
    /// </summary>
    private static string GetLoadedGameZipFilePath()
    {
        var saveDir = GetDownloadLocalSaveDirectory(0);
        foreach (var downFile in LoadedFiles)
        {
            var loadedFileRelativePath = downFile.config.relativePath;
            if (loadedFileRelativePath.StartsWith(GameZipFileName))
            {
                var ext = Path.GetExtension(GameZipFileName);
                if (!loadedFileRelativePath.EndsWith(ext))
                {
                    ext = Path.GetExtension(loadedFileRelativePath);
                    loadedFileRelativePath = loadedFileRelativePath.Substring(0, loadedFileRelativePath.Length - ext.Length) + ".001";
                }
                var loadedFileLocalPath = Path.Combine(saveDir, loadedFileRelativePath);
                Log.Instance.Info(loadedFileLocalPath);

                if (File.Exists(loadedFileLocalPath))
                {
                    return loadedFileLocalPath;
                }
                else
                {
                    return null;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Listener exceptions are caught so a failing handler cannot break the timer tick; the same
    /// holds for the other Invoke methods.
    /// </summary>
    private static void InvokeDownloadProgress(float downloadProgress, ulong downloadedBytes)
    {
        try
        {
            onDownloadProgress?.Invoke(downloadProgress, downloadedBytes);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Removes the timer before notifying, so Updating is already false inside the handler.
    /// </summary>
    private static void InvokeUpdateError(string error)
    {
        Debug.Log("更新版本发生错误:" + error);
        RemoveTimer();
        try
        {
            onUpdateError?.Invoke(error);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Stores the state before notifying, so the next tick dispatches on it.
    /// </summary>
    private static void InvokeUpdateState(UpdateState state)
    {
        CurrentUpdateState = state;
        Debug.Log("Update state:" + state);
        try
        {
            onUpdateState?.Invoke(state);
        }
        catch (Exception ex)
        {

        }
    }

    private static void InvokeUpdateProgress(int current, int total)
    {
        try
        {
            onUpdateProgress?.Invoke(current, total);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Builds display text from a fraction and a byte count, and returns empty when no bytes were
    /// queued. Example: progress 0.25 with 5242880 bytes estimates 20971520 total and gives
    /// "下载:25%, 5/20M". At exactly 1 it shows only the downloaded size, in M above 1 MiB and in KB
    /// otherwise.
    /// </summary>
    public static string GetDownloadProgressText(float downloadProgress, ulong downloadedBytes)
    {
        if (NewGameUpdateUtil.DownloadTotalBytes == 0)
        {
            return "";
        }
        if (downloadProgress == 1)
        {
            if (downloadedBytes > 1024 * 1024)
            {
                return string.Format("下载完成:{0}M", UnityEngine.Mathf.Floor(downloadedBytes / 1024 / 1024));
            }
            else
            {
                return string.Format("下载完成:{0}KB", UnityEngine.Mathf.Floor(downloadedBytes / 1024));
            }
        }
        else
        {
            ulong totalBytes = 0;
            if (downloadProgress > 0 && downloadedBytes > 0)
            {
                totalBytes = (ulong)(downloadedBytes / downloadProgress);
            }
            if (totalBytes > 0)
            {
                if (totalBytes > 1024 * 1024)
                {
                    return string.Format("下载:{0}%, {1}/{2}M", UnityEngine.Mathf.Floor(downloadProgress * 100), UnityEngine.Mathf.Floor(downloadedBytes / 1024 / 1024), UnityEngine.Mathf.Floor(totalBytes / 1024 / 1024));
                }
                else
                {
                    return string.Format("下载:{0}%, {1}/{2}KB", UnityEngine.Mathf.Floor(downloadProgress * 100), UnityEngine.Mathf.Floor(downloadedBytes / 1024), UnityEngine.Mathf.Floor(totalBytes / 1024));
                }
            }
            else
            {
                return string.Format("下载:{0}%", UnityEngine.Mathf.Floor(downloadProgress * 100));
            }
        }
    }

    /// <summary>
    /// One file transfer. Load starts or resumes it, Update polls it on each tick until isDone or
    /// isError, and Retry restarts it after an error.
    /// </summary>
    private class DownloadFile
    {
        public string Url { get; private set; }
        public FileItem config { get; private set; }

        public DownloadFile(FileItem file, string rootUrl)
        {
            config = file;
            Url = Path.Combine(rootUrl, file.relativePath);
            TotalBytes = file.size;
        }

        public bool isDone { get; private set; }
        public bool isError { get; private set; }

        /// <summary>
        /// Bytes already on disk when the request began. They are added to request.downloadedBytes
        /// so progress covers the whole file.
        /// </summary>
        private long AppendBytes = 0;
        public string Error
        {
            get
            {
                if (request != null)
                {
                    return request.error;
                }
                return null;
            }
        }

        /// <summary>
        /// Fraction of this file that has been received, or 0 before a request exists.
        /// </summary>
        public float DownloadProgress
        {
            get
            {
                if (request != null)
                {
                    return (DownloadedBytes * 1.0f / TotalBytes);
                }
                return 0;
            }
        }

        public long DownloadedBytes
        {
            get
            {
                if (request != null)
                {
                    return (long)request.downloadedBytes + AppendBytes;
                }
                return 0;
            }
        }

        public long TotalBytes { get; private set; }

        /// <summary>
        /// 开始加载
        /// </summary>
        public void Load()
        {
            if (request != null) return;
            var loadedBytes = 0L;
            var fileLocalPath = GetDownloadFileLocalPath(config);
            if (File.Exists(fileLocalPath))
            {
                var fileInfo = new FileInfo(fileLocalPath);
                if (fileInfo.Length == TotalBytes)
                {
                    isDone = true;
                    return;
                }
                else if (fileInfo.Length < TotalBytes && fileInfo.Length > 0)
                {
                    loadedBytes = fileInfo.Length;
                }
            }
            this.AppendBytes = loadedBytes;
            request = UnityWebRequest.Get(Url);
            if (loadedBytes > 0)
            {
                request.SetRequestHeader("Range", "bytes=" + loadedBytes + "-");
                Log.Instance.Info(string.Format("{0}断点续传,文件总大小{1},续传位置{2}", config.relativePath, TotalBytes, loadedBytes));
            }
            request.downloadHandler = new DownloadHandlerFile(fileLocalPath, loadedBytes > 0);
            requestAsync = request.SendWebRequest();
            Log.Instance.Info("开始下载:" + config.relativePath);
        }
        private int RetryTimes = 0;
        //最多重试3次
        private const int MAX_RETRY_TIMES = 3;
        /// <summary>
        /// Allows three retries, so up to four attempts in all. It drops the old request and calls
        /// Load again, which resumes from whatever is on disk; after an error with a message Update
        /// has already deleted that file.
        /// </summary>
        public bool Retry()
        {
            if (RetryTimes >= MAX_RETRY_TIMES)
            {
                return false;
            }
            try
            {
                if (request != null)
                {
                    request.Dispose();
                    if (request.downloadHandler != null)
                    {
                        request.downloadHandler.Dispose();
                    }
                    request = null;
                }
            }
            catch (Exception ex)
            {

            }
            isDone = false;
            isError = false;
            RetryTimes += 1;
            Load();
            return true;
        }

        /// <summary>
        /// Does nothing until a request exists or after success. When the request ends without
        /// success it sets isError and, if an error message is present, deletes the partial file so
        /// the next attempt starts clean.
        /// </summary>
        public void Update()
        {
            if (request == null) return;
            if (isDone) return;
            var res = request.result;
            if (requestAsync.isDone)
            {
                if (res == UnityWebRequest.Result.Success)
                {
                    isDone = true;
                    Log.Instance.Info("完成下载:" + config.relativePath);
                }
                else
                {
                    isError = true;
                    if (!string.IsNullOrEmpty(request.error))
                    {
                        Log.Instance.Info("下载游戏包文件时发生错误:" + request.error);
                        var fileLocalPath = GetDownloadFileLocalPath(config);
                        if (File.Exists(fileLocalPath))
                        {
                            try
                            {
                                File.Delete(fileLocalPath);
                                Log.Instance.Info("删除下载错误的游戏包文件:" + fileLocalPath);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null until Load runs; Retry sets it back to null before loading again.
        /// </summary>
        private UnityWebRequest request;
        private UnityWebRequestAsyncOperation requestAsync;
    }
}
