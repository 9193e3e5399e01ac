/*
 * Watches for a removable drive that carries a marker file, then installs game content from it.
 * First it copies shared images and videos. Then, for each queued game, it imports a registry
 * file, extracts an AppData archive and extracts the game archive, both with an external 7z.exe.
 * Games are handled one at a time from a queue of ids. Each step's completion handler starts the
 * next: DoUpdateGame, DoUnzipAppData, OnUnzipAppDataExit, DoUnzipGame, OnUnzipGameExit,
 * UpdateNextGame. Process callbacks run off Unity's main thread, so they only set fields (state,
 * GameUpdateOnceDirty, Finish), and Update reads these each frame to change the UI and game list.
 */
using UnityEngine;
using System.IO;
using lo;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class UsbUpdateGame : MonoBehaviour
{

    /// <summary>
    /// Name of the file whose presence in a drive's root marks that drive as an update source.
    /// </summary>
    private readonly string usbFlag = "raltedorgameupdate";

    /// <summary>
    /// Ids of games still waiting to be updated; UpdateNextGame takes them from the front.
    /// </summary>
    private List<int> AllGames = new List<int>();

    /// <summary>
    /// Set once a drive is found and not cleared in this class, so detection runs at most once per
    /// component.
    /// </summary>
    private bool Busy;

    private int GameId;

    private string UsbDrive;

    /// <summary>
    /// True when the bulk GameRes folder was copied, which makes the per-game DoCopyRes step skip.
    /// </summary>
    private bool AllGameResUpdated;

    /// <summary>
    /// The running extraction process; only one exists at a time, and the exit handlers read its
    /// exit code, dispose it and set it to null.
    /// </summary>
    private static Process zipProcess;
    /// <summary>
    /// Matches a leading percentage in 7z progress output, e.g. "45% 3 - file" gives 45.
    /// </summary>
    private Regex UnzipProgressReg = new Regex("^(\\d{1,3})%", RegexOptions.IgnoreCase);

    /// <summary>
    /// Set by any non-empty stderr line from 7z and reset only when a game starts, so an AppData
    /// extraction error also marks that game's update as failed.
    /// </summary>
    private bool IsError;

    void Start()
    {
        StartCoroutine(LoopCheckUsb());
    }

    System.Collections.IEnumerator LoopCheckUsb()
    {
        string updateDir = null;
        while (true)
        {
            // Waits before each check, so the first scan happens 15 seconds after Start.
            yield return new WaitForSeconds(15);

            // Turning detection off ends the coroutine for good.
            if (!CheckUpdate.Instance.EnableUsbDetect)
            {
                yield break;
            }

            if (!Busy)
            {
                updateDir = CheckHasValidUsbDrive();
                if (updateDir != null)
                {
                    // Leaving the loop ends polling; the update then runs once.
                    break;
                }
            }
        }

        Busy = true;
        DoUpdateGameByUsb(updateDir);
    }

    string CheckHasValidUsbDrive()
    {
        var drives = Directory.GetLogicalDrives();
        // Two or fewer logical drives is treated as no update drive present.
        if (drives.Length <= 2)
        {
            return null;
        }

        foreach (var drive in drives)
        {
            // 游戏盘
            if (drive.StartsWith("C:") || drive.StartsWith("D:"))
                continue;

            // Returns the first drive root, e.g. "E:\", that holds the marker file; C: and D: are
            // never returned.
            if (File.Exists(Path.Combine(drive, this.usbFlag)))
            {
                return drive;
            }
        }

        return null;
    }

    string GetGamePackFolder(int gameId)
    {
        return Path.Combine(UsbDrive, "Cache", gameId.ToString());
    }

    string GetGameResPackFolder()
    {
        return Path.Combine(UsbDrive, "Cache", "GameRes");
    }

    string GetGamePackAppDataZipFilePath(int gameId)
    {
        return Path.Combine(GetGamePackFolder(gameId), "appData.7z");
    }

    string GetGameZipFilePath(int gameId)
    {
        var folder = GetGamePackFolder(gameId);
        // Only the first volume is located; 7z reads the following volumes from the same folder.
        var filePath = Path.Combine(folder, "game/game.7z.001");
        if (!File.Exists(filePath))
        {
            return null;
        }

        return filePath;
    }

    async void DoUpdateGameByUsb(string usbDrive)
    {
        UsbDrive = usbDrive;
        AllGameResUpdated = false;
        OnLog("检测到U盘更新:" + usbDrive);

        // Only games with status add are queued, sorted by ascending id.
        var allGames = LocalDataUtil.GetAllGameSetting().FindAll(x => x.status == GameStatus.add);
        allGames.Sort((a, b) => a.id - b.id);

        AllGames = allGames.Select(x => x.id).ToList();

        var resPackFolder = GetGameResPackFolder();
        // When the drive has a bulk media folder, every file in it is copied to D:/GameRes, and
        // the per-game media copy is then skipped.
        if (Directory.Exists(resPackFolder))
        {
            var resFiles = Directory.GetFiles(resPackFolder);
            if (resFiles.Length > 0)
            {
                this.AllGameResUpdated = true;
                // Awaited so all media copies finish before the first game starts.
                await UpdateGameRes(new List<string>(resFiles));
            }
        }

        UpdateNextGame();
    }

    async Task UpdateGameRes(List<string> resList)
    {
        int total = resList.Count;
        OnLog(string.Format("拷贝游戏图片和视频，共{0}个", resList.Count));
        if (!Directory.Exists("D:/GameRes"))
            Directory.CreateDirectory("D:/GameRes");
        // Pops from the front, so with 3 files the first copy shows "1/3" because 2 remain after
        // removal.
        while (resList.Count > 0)
        {
            var source = resList[0];
            resList.RemoveAt(0);
            var target = Path.Combine("D:/GameRes", Path.GetFileName(source));
            UpdateState(string.Format("拷贝视频图片：{0}/{1}", total - resList.Count, total));
            // A failed copy has already been logged by CopyAsync; the loop moves on to the next
            // file.
            if (await this.CopyAsync(source, target, CancellationToken.None))
                OnLog("拷贝完成:" + target);
        }
    }

    void UpdateNextGame()
    {
        if (AllGames.Count > 0)
        {
            int nextGame = AllGames[0];
            AllGames.RemoveAt(0);
            this.DoUpdateGame(nextGame);
        }
        else
        {
            OnLog("全部游戏已更新完成");
            UpdateState("全部游戏已更新完成");
            // Finish is handled in Update on the main thread, which refreshes the list and
            // destroys this object.
            Finish = true;
        }
    }

    async void DoUpdateGame(int gameId)
    {
        GameId = gameId;
        IsError = false;
        OnLog(string.Format("开始更新游戏:{0}", gameId));
        this.UpdateState(string.Format("update:{0}", gameId));

        if (!AllGameResUpdated)
        {
            await DoCopyRes();
        }

        // The registry import is started but not awaited, so extraction runs alongside it.
        DoExecuteReg();
        // True means AppData extraction started, and its exit handler calls DoUnzipGame; otherwise
        // the game archive is extracted directly. Either way it is extracted once.
        if (!DoUnzipAppData())
        {
            DoUnzipGame();
        }
    }

    async Task DoCopyRes()
    {
        var game = LocalDataUtil.GetGameSettingById(GameId);

        var packFolder = GetGamePackFolder(GameId);
        var srcImage = Path.Combine(packFolder, "res", game.id + ".jpg");
        var srcVideo = Path.Combine(packFolder, "res", game.id + ".mp4");

        var targetImage = Path.Combine("D:/GameRes", game.id + ".jpg");
        var targetVideo = Path.Combine("D:/GameRes", game.id + ".mp4");

        // 确保目录存在
        var targetDir = Path.GetDirectoryName(targetImage);
        if (!Directory.Exists(targetDir))
            Directory.CreateDirectory(targetDir);

        if (File.Exists(srcImage))
        {
            OnLog("拷贝游戏图片:" + targetImage);
            try
            {
                // The image is copied synchronously with overwrite; a failure is only logged.
                File.Copy(srcImage, targetImage, true);
            }
            catch (Exception e)
            {
                OnLog(e.Message);
            }
        }
        else
        {
            OnLog("游戏图片不存在:" + targetImage);
        }

        if (File.Exists(srcVideo))
        {
            OnLog("拷贝游戏视频:" + targetVideo);
            await this.CopyAsync(srcVideo, targetVideo, CancellationToken.None);
        }
        else
        {
            OnLog("游戏视频不存在:" + srcVideo);
        }
    }
    
    void DoExecuteReg()
    {
        var folder = GetGamePackFolder(GameId);
        // Separators are normalised because the path is passed to regedit on its command line.
        var reg = Path.Combine(folder, GameId.ToString() + ".reg").Replace('/', Path.DirectorySeparatorChar);
        if (File.Exists(reg))
        {
            // 32-bit regedit with /s imports the file without prompts.
            var info = new ProcessStartInfo()
            {
                FileName = "C:\\Windows\\SysWOW64\\regedit.exe",
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = "/s " + reg
            };
            var process = new Process()
            {
                EnableRaisingEvents = true,
                StartInfo = info,
            };
            // Exited only fires because EnableRaisingEvents is set; the handler unsubscribes and
            // disposes the process.
            process.Exited += onRegExit;
            process.Start();
        }
    }

    private void onRegExit(object sender, EventArgs e)
    {
        var process = (Process)sender;
        process.Exited -= onRegExit;
        process.Dispose();
        OnLog("注册表写入完成");
    }
    bool DoUnzipAppData()
    {
        var gamePackZip = GetGamePackAppDataZipFilePath(GameId);
        if (!string.IsNullOrEmpty(gamePackZip) && File.Exists(gamePackZip))
        {
            var game = LocalDataUtil.GetGameSettingById(GameId);
            // Without a configured path it returns false, so the caller goes straight to the game
            // archive.
            if (string.IsNullOrEmpty(game.appData))
            {
                OnLog("游戏已打包AppData，但是表格未配置路径，跳过C盘配置文件更新：" + GameId);
                return false;
            }

            var appData = new DirectoryInfo(game.appData);
            if (Directory.Exists(game.appData))
            {
                try
                {
                    OnLog("Game AppData Exists，Delete:" + appData.FullName);
                    // Removes the old folder so no stale files remain; if deletion fails,
                    // extraction still proceeds and overwrites files.
                    appData.Delete(true);
                }
                catch (Exception e)
                {
                    OnLog("Delete Game AppData Fail:" + e.Message);
                }
            }
            // Extracts into the parent of the configured AppData path.
            this.DoUnzipFile(gamePackZip, appData.Parent.FullName, OnUnzipAppDataExit);
            return true;
        }

        return false;
    }

    string GetUpdateFlagFile()
    {
        // Marker file beside the game's exe; it is written after a clean extraction, and its
        // presence makes later runs skip that game.
        return Path.Combine(Path.GetDirectoryName(LocalDataUtil.GetGameSettingById(GameId).exe), "updated_flag");
    }

    void DoUnzipGame()
    {
        var gamePackageZip = GetGameZipFilePath(GameId);

        // The marker is checked before the archive, so an installed game is skipped even if its
        // archive is present.
        if (File.Exists(GetUpdateFlagFile()))
        {
            this.OnLog(string.Format("游戏 {0} 已更新完成，跳过", GameId));
            UpdateNextGame();
        }
        else
        {
            if (!string.IsNullOrEmpty(gamePackageZip))
            {
                var gameFolder = new DirectoryInfo(CheckUpdate.Instance.GetGameFolder(GameId));
                if (gameFolder.Exists)
                {
                    OnLog("Game Folder Exists，Delete:" + gameFolder.FullName);
                    // Recursive delete, so the new install does not mix with old files.
                    gameFolder.Delete(true);
                }
                OnLog("解压游戏到：" + gameFolder.Parent.FullName);
                DoUnzipFile(gamePackageZip, gameFolder.Parent.FullName, OnUnzipGameExit);
            }
            else
            {
                OnLog("解压失败,游戏压缩包不存在");
                // A missing archive still advances the queue, so one bad game doesn't stop the
                // rest.
                UpdateNextGame();
            }
        }
    }

    void DoUnzipFile(string zipFilePath, string outputFolder, EventHandler onExit)
    {
        // 7z.exe is expected in the same folder as the running executable.
        var path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        var info = new ProcessStartInfo()
        {
            FileName = Path.Combine(path, "7z.exe"),
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Arguments = string.Format("x \"{0}\" \"-o{1}/\" -y -bb0 -bsp1 -aoa -pgamecenter-standin", zipFilePath, outputFolder)
        };

        zipProcess = new Process();
        zipProcess.StartInfo = info;
        zipProcess.EnableRaisingEvents = true;
        zipProcess.OutputDataReceived += OnUnzipOutput;
        zipProcess.ErrorDataReceived += OnUnzipError;
        zipProcess.Exited += onExit;
        zipProcess.Start();
        // Asynchronous reading must begin after Start for the line events to fire.
        zipProcess.BeginOutputReadLine();
        zipProcess.BeginErrorReadLine();
        OnLog("解压游戏文件:" + zipFilePath);
    }

    void OnUnzipAppDataExit(object sender, EventArgs e)
    {
        // Runs on a thread pool thread, so it only logs and chains to the next step instead of
        // touching Unity objects.
        OnLog("unzip appData exit:" + zipProcess.ExitCode);
        zipProcess.OutputDataReceived -= OnUnzipOutput;
        zipProcess.ErrorDataReceived -= OnUnzipError;
        try
        {
            zipProcess.Dispose();
        }
        catch
        {

        }
        zipProcess = null;
        // The game archive is extracted next, whatever the AppData exit code.
        DoUnzipGame();
    }

    void OnUnzipGameExit(object sender, EventArgs e)
    {
        OnLog("unzip game exit:" + zipProcess.ExitCode);
        zipProcess.OutputDataReceived -= OnUnzipOutput;
        zipProcess.ErrorDataReceived -= OnUnzipError;
        try
        {
            zipProcess.Dispose();
        }
        catch
        {

        }
        zipProcess = null;

        var game = LocalDataUtil.GetGameSettingById(GameId);
        // The marker is written only if 7z printed no errors and the exe now exists; otherwise the
        // game is retried on the next run.
        if (!IsError && File.Exists(game.exe))
        {
            File.WriteAllText(GetUpdateFlagFile(), game.id.ToString());
        }

        if (!IsError)
        {
            OnLog(string.Format("[{0}:{1}] 更新完成", game.id, game.name));
        }
        else
        {
            OnLog(string.Format("[{0}:{1}] 更新失败", game.id, game.name));
        }
        // Update refreshes the game list after each game, on the main thread.
        GameUpdateOnceDirty = true;
        UpdateNextGame();
    }

    void OnUnzipError(object sender, DataReceivedEventArgs e)
    {
        // Empty stderr lines do not count as errors.
        if (string.IsNullOrEmpty(e.Data))
            return;

        IsError = true;
        UpdateState(string.Format("error {0}:{1}", GameId, e.Data));
        OnLog(e.Data);
    }

    void OnUnzipOutput(object sender, DataReceivedEventArgs e)
    {
        // Null data marks the end of the output stream.
        if (e.Data == null)
            return;

        // Trimmed so leading whitespace does not stop the ^ anchor from matching.
        var match = UnzipProgressReg.Match(e.Data.Trim());
        if (match.Success)
        {
            int percent = int.Parse(match.Groups[1].Value);
            UpdateState(string.Format("unzip {0}:{1}%", GameId, percent));
        }
        OnLog(e.Data);
    }

    #region LogOnGUI

    /// <summary>
    /// Streams a file copy in 81920-byte chunks and returns true on success. The copy presizes the
    /// target and, on success, copies the source's timestamps and attributes. Only IOException is
    /// caught and returned as false; other exceptions reach the caller.
    /// </summary>
    private async Task<bool> CopyAsync(string sourcePath, string destinationPath, CancellationToken cancellationToken)
    {
        var source = new FileInfo(sourcePath);

        bool operationCanceled = false;
        int copyBufferSize = 81920;
        try
        {
            using (var sourceStream = source.OpenRead())
            {
                if (File.Exists(destinationPath))
                {
                    // Any existing destination is deleted first, so the copy always starts from an
                    // empty file.
                    File.Delete(destinationPath);
                }
                // WriteThrough makes writes go past the OS cache to the drive.
                using (var destinationStream = File.Create(destinationPath, copyBufferSize, FileOptions.WriteThrough))
                {
                    try
                    {
                        // Presizing reserves the full length up front.
                        destinationStream.SetLength(sourceStream.Length);
                        await sourceStream.CopyToAsync(destinationStream, copyBufferSize, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        operationCanceled = true;
                    }
                }
            }
        }
        catch (IOException e)
        {
            OnLog(e.Message);
            return false;
        }

        // A cancelled copy leaves no partial file; the callers shown pass CancellationToken.None.
        if (operationCanceled)
        {
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }
            return false;
        }
        File.SetCreationTimeUtc(destinationPath, source.CreationTimeUtc);
        File.SetLastWriteTimeUtc(destinationPath, source.LastWriteTimeUtc);
        File.SetAttributes(destinationPath, source.Attributes);
        return true;
    }

    private void OnLog(string msg)
    {
        if (string.IsNullOrEmpty(msg))
            return;

        Log.Instance.Info("usb update game:" + msg);
    }

    private bool GameUpdateOnceDirty;

    private bool Finish;

    private bool stateDirty;

    private string state;

    /// <summary>
    /// Only the latest message is kept, and Update pushes it once per frame, so messages set
    /// between frames are never shown.
    /// </summary>
    private void UpdateState(string msg)
    {
        this.stateDirty = true;
        this.state = msg;
    }

    private void Update()
    {
        if (stateDirty)
        {
            stateDirty = false;
            CommonModel.getInstance().SetUpdateText(state);
        }

        // Finish takes precedence over GameUpdateOnceDirty; its refresh also covers the last game.
        if (Finish)
        {
            Finish = false;
            this.RefreshGameList(true);
            // Destroying the object ends the updater, so IsUpdating no longer applies.
            GameObject.Destroy(gameObject);
        }
        else if (GameUpdateOnceDirty)
        {
            this.GameUpdateOnceDirty = false;
            this.RefreshGameList(false);
        }
    }

    private void RefreshGameList(bool finish)
    {
        PlayerRefUtils.GameListDirty = true;
        CommonModel.getInstance().UpdateModel("ADD_GAME");
        HttpRequest.Instance.RequestPostAllGameList();

        if (finish)
            CheckUpdate.Instance.CheckSteamLauncher();
    }

    /// <summary>
    /// True from drive detection until the last game finishes.
    /// </summary>
    public bool IsUpdating => this.Busy && !this.Finish;
    #endregion

}
