/*
 * Downloads a set of changed files, unpacks any zip packages, and copies the results over the
 * game's install directory, all driven by a repeating timer callback. DoUpdateVersion fills a
 * waiting queue and starts the timer. Each tick, TimerUpdateHandler pauses while a user is logged
 * in; otherwise it advances the downloads, with at most three in flight, plus resume and retry.
 * When the queues empty, Unzip starts a worker thread that writes UnzipCurrentState and Error, and
 * the timer polls these to raise events. Replacement either copies files directly or hands a JSON
 * file list to an external updater process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using common;
using Newtonsoft.Json;

/// <summary>
/// Every member is static, so one process can run only one update at a time, and repeated calls
/// share the same queues and state.
/// </summary>
public class UpdateUtil
{
    /// <summary>
    /// 最大下载线程数
    /// </summary>
    private const int MAX_LOADING_THREAD = 3;
    /// <summary>
    /// 压缩文件扩展名
    /// </summary>
    private const string ZIP_EXTENSION = ".zip";

    #region 公开事件
    /// <summary>
    /// 文件下载进度更新(下载进度，字节数)={bytes}
    /// </summary>
    public static Action<float, ulong> onDownloadProgress;
    /// <summary>
    /// 资源解压和文件替换阶段的进度通知=(current,total)
    /// </summary>
    public static Action<int, int> onUpdateProgress;
    /// <summary>
    /// 更新过程中的错误通知
    /// </summary>
    public static Action<string> onUpdateError;
    /// <summary>
    /// 资源更新状态通知
    /// </summary>
    public static Action<UpdateState> onUpdateState;
    #endregion

    #region 公开方法和属性

    /// <summary>
    /// 检测是否有新版本及获取最新版本号
    /// </summary>
    /// <param name="newVersion"></param>
    /// <returns></returns>
    public static bool CheckUpdateVersion(out string newVersion,out string updateContent)
    {
        // The result is fixed: callers always get true, the version "1.0" and an empty content
        // string, without any check being made.
        newVersion = "1.0";
        updateContent = "";
        return true;
    }

    /// <summary>
    /// 当前客户端版本号
    /// </summary>
    /// <returns></returns>
    public static string CurrentVersion
    {
        get
        {
            return Application.version;
        }
    }

    /// <summary>
    /// 是否在更新中
    /// </summary>
    /// <value><c>true</c> if updating; otherwise, <c>false</c>.</value>
    public static bool Updating
    {
        get
        {
            // TimerId is nonzero only between AddTimer and RemoveTimer; finishing and every error
            // report both call RemoveTimer, so this turns false in either case.
            return TimerId > 0;
        }
    }

    /// <summary>
    /// Returns the entries of newVersion whose relativePath is missing from old or whose hash
    /// differs, in newVersion order; paths only in old are not reported. Example: old {a:h1, b:h2}
    /// and new {a:h1, b:h3, c:h4} give [b, c].
    /// </summary>
    public static List<UpdateFileConfig> Compare(IEnumerable<UpdateFileConfig> old, IEnumerable<UpdateFileConfig> newVersion)
    {
        List<UpdateFileConfig> list = new List<UpdateFileConfig>();
        Dictionary<string, UpdateFileConfig> oldDict = new Dictionary<string, UpdateFileConfig>();
        foreach (var oldF in old)
        {
            // Uses the indexer rather than Add, so a duplicate path in old does not throw and the
            // last entry wins.
            oldDict[oldF.relativePath] = oldF;
        }

        foreach (var newF in newVersion)
        {
            UpdateFileConfig oldF = null;
            oldDict.TryGetValue(newF.relativePath, out oldF);
            if (oldF == null || oldF.hash != newF.hash)
            {
                list.Add(newF);
            }
        }
        return list;
    }

    /// <summary>
    /// 开始更新版本
    /// </summary>
    /// <param name="version"></param>
    /// <param name="rootUrl"></param>
    /// <param name="updateFileList"></param>
    public static void DoUpdateVersion(string version,string rootUrl, List<UpdateFileConfig> updateFileList, bool useStandaloneUpdater)
    {
        // Clearing all three queues means a repeated call starts from a fresh file list, while
        // AddTimer below keeps any already registered timer.
        LoadWaitingFiles.Clear();
        LoadingFiles.Clear();
        LoadedFiles.Clear();
        // This must be set before GetDownloadLocalSaveDirectory is called below and before any
        // DownloadFile.Load, because the version is the final folder name of every local path.
        newVersion = version;
        enableStandaloneUpdater = useStandaloneUpdater;

        foreach (var f in updateFileList)
        {
            LoadWaitingFiles.Add(new DownloadFile(f, rootUrl));
        }

        //检测目录是否存在
        string localSaveDir = GetDownloadLocalSaveDirectory();
        if (!Directory.Exists(localSaveDir))
        {
            Directory.CreateDirectory(localSaveDir);
        }

        DownloadProgress = 0;
        DownloadTotalBytes = 0;
        // The summed config sizes become the denominator in UpdateDownloadProgress. With an empty
        // list, the first tick's CheckDownloadState finds both queues empty and goes straight to
        // Unzip.
        for (int i = 0; i < LoadWaitingFiles.Count; i++)
        {
            DownloadTotalBytes += LoadWaitingFiles[i].config.size;
        }

        // The state is set before the timer starts, so the first tick already takes the download
        // branch.
        InvokeUpdateState(UpdateState.download);
        AddTimer();
    }
    #endregion

    #region 私有方法和变量
    /// <summary>
    /// 下载的总字节
    /// </summary>
    private static long DownloadTotalBytes = 0;
    /// <summary>
    /// 下载进度
    /// </summary>
    private static float DownloadProgress = 0;

    /// <summary>
    /// 开始检测状态
    /// </summary>
    private static void AddTimer()
    {
        if (TimerId == 0)
        {
            // The returned id is what marks an update as running. The TimerId == 0 guard keeps a
            // second DoUpdateVersion call from registering a second callback.
            TimerId = common.TimerUtils.getInstance().setCountdown(int.MaxValue, null, TimerUpdateHandler, 0.1f, 1);
        }
    }

    /// <summary>
    /// 移除定时器
    /// </summary>
    private static void RemoveTimer()
    {
        if (TimerId > 0)
        {
            common.TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }

    public static bool Pausing { get; private set; }

    /// <summary>
    /// While a user is logged in, every tick returns here, so no new downloads start and no state
    /// is reported. Requests already sent and a running worker thread are not stopped. Each
    /// transition is logged only once, through the Pausing flag.
    /// </summary>
    private static void TimerUpdateHandler(float remainSeconds)
    {
        //玩家正在登录的话，暂停下载
        if (CommonModel.getInstance().User != null)
        {
            if (!Pausing)
            {
                Pausing = true;
                Log.Instance.Info("Update:由于玩家登录,暂停下载和更新程序");
            }
            return;
        }
        else
        {
            if (Pausing)
            {
                Pausing = false;
                Log.Instance.Info("Update:玩家退出登录,继续下载和更新程序");
            }
        }

        // The branch is chosen by CurrentUpdateState, which only InvokeUpdateState changes.
        if (CurrentUpdateState == UpdateState.download)
        {
            UpdateDownloadProgress();
            CheckDownloadState();
        }
        else if (CurrentUpdateState == UpdateState.unzip)
        {
            // The worker thread only sets the dirty flag and counters, so the progress handlers
            // are called from this callback rather than from the worker.
            if (UpdateProgressDirty)
            {
                UpdateProgressDirty = false;
                InvokeUpdateProgress(UpdateCurrent,UpdateTotal);
            }
            // Error reporting also removes the timer, so an error is reported once. If the worker
            // passes from replace to finish before a tick sees replace, the finish case here still
            // completes the update.
            switch (UnzipCurrentState)
            {
                case UnzipState.error:
                    InvokeUpdateError(Error);
                    break;
                case UnzipState.replace:
                    InvokeUpdateState(UpdateState.update);
                    break;
                case UnzipState.finish:
                    InvokeUpdateState(UpdateState.complete);
                    RemoveTimer();
                    break;
            }
        }
        else if(CurrentUpdateState == UpdateState.update)
        {
            if (UpdateProgressDirty)
            {
                UpdateProgressDirty = false;
                InvokeUpdateProgress(UpdateCurrent, UpdateTotal);
            }
            // The replace case is not needed here, because this branch is only reached after
            // replace has already been reported.
            switch (UnzipCurrentState)
            {
                case UnzipState.error:
                    InvokeUpdateError(Error);
                    break;
                case UnzipState.finish:
                    InvokeUpdateState(UpdateState.complete);
                    RemoveTimer();
                    break;
            }
        }
    }

    /// <summary>
    /// 定时器ID
    /// </summary>
    private static int TimerId = 0;
    /// <summary>
    /// 当前的状态
    /// </summary>
    private static UpdateState CurrentUpdateState = UpdateState.none;
    /// <summary>
    /// 解压文件发生错误的信息，或者其他类型的错误
    /// </summary>
    private static string Error = null;

    /// <summary>
    /// 检测文件是否下载完毕
    /// </summary>
    private static void CheckDownloadState()
    {
        //检测正在下载的文件状态
        if (LoadingFiles.Count > 0)
        {
            // The i-- after RemoveAt keeps the element that shifts into slot i from being skipped.
            // A file that Load found already complete has no request, so Update returns early and
            // the isDone flag set by Load moves it to LoadedFiles.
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
                    // 重试
                    if (!downloadFile.Retry())
                    {
                        // After three failed retries the error stops the timer. The rest of this
                        // tick still runs, but no later tick does, and the failed file stays in
                        // LoadingFiles.
                        Error = downloadFile.Error;
                        InvokeUpdateError(Error);
                    }
                }
            }
        }

        // Only one file is started per tick, so it takes three ticks to reach MAX_LOADING_THREAD
        // concurrent downloads.
        if (LoadingFiles.Count < MAX_LOADING_THREAD && LoadWaitingFiles.Count > 0)
        {
            //添加新的下载文件
            var f = LoadWaitingFiles[0];
            LoadWaitingFiles.RemoveAt(0);
            LoadingFiles.Add(f);
            f.Load();
        }

        // Unzip switches the state to unzip, so this branch and Unzip are not entered again on
        // later ticks.
        if (LoadingFiles.Count == 0 && LoadWaitingFiles.Count == 0)
        {
            UnityEngine.Debug.Log("Download finish");
            Unzip();
        }
    }

    /// <summary>
    /// 更新下载字节数的状态
    /// </summary>
    private static void UpdateDownloadProgress()
    {
        // Finished files count at their full configured size, and in-flight files count their
        // resumed offset plus the bytes received. Example: total 300, one finished file of 100,
        // one file resumed at 20 that has received 30 more: 150/300 = 0.5.
        long bytes = 0;
        foreach (var f in LoadedFiles)
        {
            bytes += f.TotalBytes;
        }
        foreach (var f in LoadingFiles)
        {
            bytes += f.DownloadedBytes;
        }
        float progress = bytes * 1.0f / DownloadTotalBytes;
        // The event fires only when the ratio changes, not on every tick.
        if (progress != DownloadProgress)
        {
            DownloadProgress = progress;
            InvokeDownloadProgress(progress, (ulong)bytes);
        }
    }

    /// <summary>
    /// 下载更新文件的保存目录
    /// </summary>
    /// <returns></returns>
    public static string GetDownloadLocalSaveDirectory(string version = null)
    {
        // Builds MyDocuments/<productName>Update/<version>, using the current newVersion when no
        // version is passed. Example: product "Game" and version "1.2" give
        // Documents/GameUpdate/1.2.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.productName + "Update", string.IsNullOrEmpty(version) ? newVersion : version);
    }

    /// <summary>
    /// 获取下载的文件的本地保存路径
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    private static string GetDownloadFileLocalPath(UpdateFileConfig file)
    {
        // Zip packages are stored with ".zip" appended to their relative path. Example:
        // "Data/pack" is saved as ".../Data/pack.zip".
        string path = Path.Combine(GetDownloadLocalSaveDirectory(), file.relativePath);
        if (file.zip)
        {
            return path + ZIP_EXTENSION;
        }
        else {
            return path;
        }
    }

    /// <summary>
    /// 压缩文件的解压输出目录
    /// </summary>
    /// <param name="zipFile">Zip file.</param>
    private static string GetUnzipOutputDirectory(string zipFile)
    {
        // With a single argument, Path.Combine returns it unchanged, so an archive is extracted
        // into its own folder inside the download directory, where the replace step later finds
        // the contents.
        return Path.Combine(Path.GetDirectoryName(zipFile));
    }

    /// <summary>
    /// 解压之后当前更新目录
    /// </summary>
    private static string UpdateWorkingDirectory = null;
    /// <summary>
    /// Uses the current directory if &lt;productName&gt;.exe is found there, otherwise the folder
    /// of the running process's main module. It returns null only if neither file exists, and Unzip
    /// turns that null into an error.
    /// </summary>
    private static string GetWorkingDirectory()
    {
        string productName = Application.productName;
        string workDir = System.Environment.CurrentDirectory;
        string exePath = Path.Combine(workDir, productName + ".exe");

        if (File.Exists(exePath))
            return workDir;

        exePath = Process.GetCurrentProcess().MainModule.FileName;
        if (File.Exists(exePath))
            return Path.GetDirectoryName(exePath);

        return null;
    }

    /// <summary>
    /// 解压文件的状态
    /// </summary>
    private static UnzipState UnzipCurrentState = UnzipState.none;

    /// <summary>
    /// 解压文件包
    /// </summary>
    private static void Unzip()
    {
        //通知上层正在解压文件
        InvokeUpdateState(UpdateState.unzip);

        //查找解压运行目录
        UpdateWorkingDirectory = GetWorkingDirectory();
        // This only sets the error state; the next tick's unzip branch reports it and stops the
        // timer.
        if (string.IsNullOrEmpty(UpdateWorkingDirectory))
        {
            UnzipCurrentState = UnzipState.error;
            Error = "unzip destination not found";
            return;
        }

        //异步解压文件包
        UnzipCurrentState = UnzipState.unziping;
        Error = null;
        Thread thread = new Thread(new ThreadStart(DoUnzipAndUpdateFiles));
        // As a background thread, the worker does not keep the process alive at exit, and
        // extraction and copying do not block the timer callback.
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Runs on the worker thread. It extracts each downloaded zip in LoadedFiles order and stops at
    /// the first one that DoUnzipFile marks as failed. Then it sets replace and picks a replacement
    /// strategy, turning any exception that escapes into the error state.
    /// </summary>
    private static void DoUnzipAndUpdateFiles()
    {
        for (int i = 0; i < LoadedFiles.Count; i++)
        {
            var downloadFile = LoadedFiles[i];
            if (downloadFile.config.zip)
            {
                //解压缩
                DoUnzipFile(GetDownloadFileLocalPath(downloadFile.config));
                if (UnzipCurrentState == UnzipState.error)
                    return;
            }
        }

        // The timer turns this value into UpdateState.update on its next tick.
        UnzipCurrentState = UnzipState.replace;
        Error = null;
        try
        {
            if (enableStandaloneUpdater)
            {
                ReplaceFilesWithExternal();
            }
            else {
                ReplaceFiles();
            }
        }
        catch (System.Exception ex)
        {
            Error = ex.Message;
            UnzipCurrentState = UnzipState.error;
        }
    }

    private static void DoUnzipFile(string zipFilePath)
    {
        string unzipedDir = GetUnzipOutputDirectory(zipFilePath);
        try {
            if (!Directory.Exists(unzipedDir))
            {
                Directory.CreateDirectory(unzipedDir);
            }

            using var fs = File.OpenRead(zipFilePath);
            using ZipInputStream zipStream = new ZipInputStream(fs);
            ZipEntry entry = null;

            UnityEngine.Debug.Log("unzip output:"+ unzipedDir);

            int size = 2048;
            byte[] buffer = new byte[size];
            // The root ends with a separator, so a sibling folder such as "<dir>Other" cannot pass
            // the prefix test. Example: dir "/d/Data" with entry "../x" resolves to "/d/x", which
            // does not start with "/d/Data/" and throws.
            string unzipedRoot = Path.GetFullPath(unzipedDir) + Path.DirectorySeparatorChar;
            while ((entry = zipStream.GetNextEntry()) != null)
            {
                //条目只能解压到解压目录之内
                if (!Path.GetFullPath(Path.Combine(unzipedDir, entry.Name)).StartsWith(unzipedRoot, StringComparison.Ordinal))
                {
                    throw new IOException("zip entry outside the unzip folder: " + entry.Name);
                }
                // Entries that name only a directory have an empty file name, so they create
                // folders and write nothing.
                string directoryName = Path.GetDirectoryName(entry.Name);
                string fileName = Path.GetFileName(entry.Name);

                if (directoryName != String.Empty)
                {
                    Directory.CreateDirectory(Path.Combine(unzipedDir, directoryName));
                }

                if (fileName != String.Empty)
                {
                    string outputFile = Path.Combine(unzipedDir, entry.Name);
                    // An existing file from an earlier extraction is removed before File.Create
                    // writes the new content.
                    if (File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }

                    Log.Instance.Info("开始解压:" + outputFile);

                    using FileStream outputStream = File.Create(outputFile);

                    // Copies in 2048-byte chunks until Read returns 0, which ZipInputStream does
                    // at the end of the current entry.
                    while (true)
                    {
                        size = zipStream.Read(buffer, 0, buffer.Length);
                        if (size > 0)
                        {
                            outputStream.Write(buffer, 0, size);
                        }
                        else {
                            break;
                        }
                    }
                    outputStream.Close();

                    Log.Instance.Info("完成解压:" + outputFile);
                }
            }
            zipStream.Close();
            fs.Close();
        }
        catch (System.Exception ex)
        {
            // Any failure ends extraction of this archive: a bad archive, an IO error or the path
            // check above. DoUnzipAndUpdateFiles checks this state after each call.
            Error = ex.Message;
            UnzipCurrentState = UnzipState.error;
            Log.Instance.Info("解压文件时发生错误:" + Error);
        }

        // Deleting the archive matters because Load accepts an existing zip of the expected size
        // without a hash check, so a bad archive left in place would be reused on the next
        // attempt. A failed delete is ignored.
        if (UnzipCurrentState == UnzipState.error && File.Exists(zipFilePath))
        {
            Log.Instance.Info("删除出错的压缩文件:" + zipFilePath);

            try
            {
                File.Delete(zipFilePath);
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// 是否使用外部更新程序替换文件
    /// </summary>
    private static bool enableStandaloneUpdater;
    /// <summary>
    /// Builds the list of files to replace and writes it as JSON to a temporary file. It then
    /// launches GameCenterUpdate.exe with that path as its only argument. It never sets finish; the
    /// state stays at replace until the exit handler sets error.
    /// </summary>
    private static void ReplaceFilesWithExternal()
    {
        string workDir = UpdateWorkingDirectory;
        // Backslashes are normalized here and on each file path, so Substring by
        // downloadDir.Length cuts each file path at the same point.
        string downloadDir = GetDownloadLocalSaveDirectory().Replace("\\", "/");
        string[] files = Directory.GetFiles(downloadDir, "*.*", SearchOption.AllDirectories);

        List<string> zipList = new List<string>();
        foreach (var f in LoadedFiles)
        {
            if (f.config.zip)
            {
                zipList.Add(f.config.relativePath);
            }
        }

        int count = files.Length;
        var replaceInfo = new UpdateReplaceFiles();
        replaceInfo.sourceDirectory = downloadDir;
        replaceInfo.targetDirectory = workDir;
        replaceInfo.files = new List<string>();

        for (int i = 0; i < count; i++)
        {
            string srcFilePath = files[i].Replace("\\", "/");
            // Example: downloadDir "C:/Docs/GameUpdate/1.2" and file
            // "C:/Docs/GameUpdate/1.2/Data/a.bin" give "Data/a.bin".
            string relativePath = srcFilePath.Substring(downloadDir.Length).TrimStart('/');
            string destFilePath = Path.Combine(workDir, relativePath);
            // Only archives that came from a zip entry are skipped. Example: "Data/pack.zip" is
            // skipped when "Data/pack" is in zipList, while any other file ending in .zip is
            // listed like a normal file.
            if (srcFilePath.EndsWith(ZIP_EXTENSION))
            {
                //跳过zip压缩包
                string subname = relativePath.Substring(0, relativePath.Length - ZIP_EXTENSION.Length);
                if (zipList.Contains(subname))
                {
                    continue;
                }
            }

            // Creates missing target folders for files that are new to the install.
            if (!File.Exists(destFilePath))
            {
                string dir = Path.GetDirectoryName(destFilePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            //强制更新更新程序，保证下次更新时能正常更新
            if (destFilePath.EndsWith(".exe") && destFilePath.EndsWith("GameCenterUpdate.exe"))
            {
                Log.Instance.Info("更新程序版本更新");
                File.Copy(srcFilePath, destFilePath, true);
                Thread.Sleep(100);
                continue;
            }

            //加入需要更新的文件列表
            replaceInfo.files.Add(relativePath);
        }

        // Newtonsoft writes the field names as they are, so the JSON has sourceDirectory,
        // targetDirectory and files.
        var json = JsonConvert.SerializeObject(replaceInfo);

        // GetTempFileName creates the empty file and returns its path. A write failure sets the
        // error state, and no updater is started.
        string tmpPath = Path.GetTempFileName();
        try
        {
            Log.Instance.Info("临时缓存更新文件配置：" + tmpPath);
            File.WriteAllText(tmpPath, json);
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            UnzipCurrentState = UnzipState.error;
            Log.Instance.Info("临时缓存更新文件时发生错误:" + Error);
            return;
        }

        string updaterPath = Path.Combine(workDir, "GameCenterUpdate.exe");
        // A missing updater ends in the error state instead of throwing, so the timer reports it.
        if (File.Exists(updaterPath))
        {
            //临时退出进程守卫
            Log.Instance.Info("进程守卫临时退出更新");
            // The guard is told to exit and given 100 ms before the updater starts.
            ProcessGuard.ExitForUpdate();
            Thread.Sleep(100);
            Log.Instance.Info("进程守卫已退出");


            Log.Instance.Info("启动外部更新程序：" + updaterPath);
            //启动外部文件
            var updateProcess = Process.Start(new ProcessStartInfo()
            {
                WorkingDirectory = workDir,
                FileName = updaterPath,
                Arguments = tmpPath,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });

            updateProcess.OutputDataReceived += OnUpdateProcessOutput;
            updateProcess.BeginOutputReadLine();
            // Without EnableRaisingEvents the Exited handler would never be called.
            updateProcess.EnableRaisingEvents = true;//启用Exited事件
            updateProcess.Exited += OnUpdateProcessExited;
        }
        else {
            Error = "GameCenterUpdate.exe Not Exists";
            UnzipCurrentState = UnzipState.error;
            Log.Instance.Info("未找到更新程序:" + Error);
            return;
        }
    }

    /// <summary>
    /// Any exit of the updater, whatever its exit code, is recorded as an error; the timer then
    /// reports it on its next tick. Both handlers are unsubscribed so the process object stops
    /// calling back.
    /// </summary>
    private static void OnUpdateProcessExited(object sender, EventArgs e)
    {
        var p = sender as Process;
        Log.Instance.Info("更新程序已退出=> " + p?.ExitCode);
        if (p != null)
        {
            p.OutputDataReceived -= OnUpdateProcessOutput;
            p.Exited -= OnUpdateProcessExited;
        }

        Error = "更新程序意外退出";
        UnzipCurrentState = UnzipState.error;
    }

    private static void OnUpdateProcessOutput(object sender, DataReceivedEventArgs e)
    {
        // At the end of the stream e.Data is null, which logs the prefix alone.
        Log.Instance.Info("更新程序输出=> " + e.Data);
    }

    /// <summary>
    /// Copies every file under the download directory over the install directory, skipping
    /// downloaded archives. After the last copy it deletes the download cache and sets finish,
    /// which the timer turns into complete.
    /// </summary>
    private static void ReplaceFiles()
    {
        string workDir = UpdateWorkingDirectory;
        string downloadDir = GetDownloadLocalSaveDirectory().Replace("\\", "/");
        string[] files = Directory.GetFiles(downloadDir, "*.*", SearchOption.AllDirectories);

        List<string> zipList = new List<string>();
        foreach (var f in LoadedFiles)
        {
            if (f.config.zip)
            {
                zipList.Add(f.config.relativePath);
            }
        }

        // Skipped archives still count toward the total.
        int count = files.Length;
        UpdateCurrent = 0;
        UpdateTotal = count;
        UpdateProgressDirty = true;

        try
        {
            for (int i = 0; i < count; i++)
            {
                string srcFilePath = files[i].Replace("\\", "/");
                string relativePath = srcFilePath.Substring(downloadDir.Length).TrimStart('/');
                string destFilePath = Path.Combine(workDir, relativePath);
                // The reported value is the file index. Example: with 5 files, progress goes 0
                // through 4 of 5 before finish.
                UpdateCurrent = i;
                UpdateProgressDirty = true;
                if (srcFilePath.EndsWith(ZIP_EXTENSION))
                {
                    //跳过zip压缩包
                    string subname = relativePath.Substring(0, relativePath.Length - ZIP_EXTENSION.Length);
                    if (zipList.Contains(subname))
                    {
                        continue;
                    }
                }

                if (!File.Exists(destFilePath))
                {
                    string dir = Path.GetDirectoryName(destFilePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                }

                // Before its executable is overwritten, the guard process is told to exit and
                // given one second, since Windows does not allow a running executable to be
                // replaced.
                if (destFilePath.EndsWith(".exe") && destFilePath.EndsWith("GameCenterGuard.exe"))
                {
                    Log.Instance.Info("守卫进程临时退出更新");
                    ProcessGuard.ExitForUpdate();
                    Thread.Sleep(1000);
                    Log.Instance.Info("守卫进程已退出");
                }

                Log.Instance.Info("开始更新文件:" + destFilePath);
                // The third argument allows overwriting existing install files.
                File.Copy(srcFilePath, destFilePath, true);
                Log.Instance.Info("完成更新文件:" + destFilePath);
            }
        }
        catch (System.Exception ex)
        {
            Error = ex.Message;
            UnzipCurrentState = UnzipState.error;
            Log.Instance.Info("更新文件时发生错误:" + Error);
            return;
        }

        //清除下载缓存
        try
        {
            // A failure to delete the cache is ignored, so the update still ends as finished.
            if (Directory.Exists(downloadDir))
            {
                Directory.Delete(downloadDir, true);
            }
        }
        catch
        {

        }

        UnzipCurrentState = UnzipState.finish;
        Log.Instance.Info("更新文件完成");
    }

    /// <summary>
    /// 当前更新过程的别名，用于拼接url路径和缓存文件目录
    /// 版本号
    /// </summary>
    private static string newVersion;


    /// <summary>
    /// 调用下载进度的事件
    /// </summary>
    /// <param name="downloadProgress"></param>
    /// <param name="downloadedBytes"></param>
    private static void InvokeDownloadProgress(float downloadProgress, ulong downloadedBytes)
    {
        // Exceptions from subscribers are swallowed in each Invoke method, so a failing handler
        // cannot break the timer tick or the state change.
        try
        {
            if (onDownloadProgress != null)
                onDownloadProgress(downloadProgress, downloadedBytes);
        }
        catch
        {

        }
    }

    /// <summary>
    /// 调用出错事件
    /// </summary>
    /// <param name="error"></param>
    private static void InvokeUpdateError(string error)
    {
        UnityEngine.Debug.Log("更新版本发生错误:" + error);
        // The timer is removed before the handler runs, so ticks stop even if the handler throws.
        RemoveTimer();
        try
        {
            if (onUpdateError != null)
                onUpdateError(error);
        }
        catch
        {

        }
    }

    /// <summary>
    /// 调用状态更新事件
    /// </summary>
    /// <param name="state"></param>
    private static void InvokeUpdateState(UpdateState state)
    {
        // Setting the state here is what switches the branch TimerUpdateHandler runs on the next
        // tick.
        CurrentUpdateState = state;
        UnityEngine.Debug.Log("Update state:" + state.ToString());
        try
        {
            if (onUpdateState != null)
                onUpdateState(state);
        }
        catch
        {

        }
    }

    private static void InvokeUpdateProgress(int current, int total)
    {
        try
        {
            if (onUpdateProgress != null)
                onUpdateProgress(current, total);
        }
        catch
        {

        }
    }

    /// <summary>
    /// 等待下载
    /// </summary>
    private static List<DownloadFile> LoadWaitingFiles = new List<DownloadFile>();
    /// <summary>
    /// 正在下载
    /// </summary>
    private static List<DownloadFile> LoadingFiles = new List<DownloadFile>();
    /// <summary>
    /// 已经下载的
    /// </summary>
    private static List<DownloadFile> LoadedFiles = new List<DownloadFile>();

    /// <summary>
    /// 解压和替换资源时的进度数据
    /// </summary>
    private static bool UpdateProgressDirty = false;
    /// <summary>
    /// ReplaceFiles writes these on the worker thread; TimerUpdateHandler forwards them when
    /// UpdateProgressDirty is set.
    /// </summary>
    private static int UpdateCurrent = 0;
    private static int UpdateTotal = 0;

    public static string GetDownloadProgressText(float downloadProgress, ulong downloadedBytes)
    {
        // Checks the current update's static total, not the arguments, so it returns an empty
        // string before any DoUpdateVersion with files.
        if (DownloadTotalBytes == 0)
            return "";
        //Loading:0%,0/0KB
        if (downloadProgress == 1.0f)
        {
            // The divisions are integer divisions on ulong before Floor. Example: 1,572,864 bytes
            // show as 1 M.
            if (downloadedBytes > 1024 * 1024)
            {
                return string.Format("Loading complete:{0}M",
                 Mathf.Floor(downloadedBytes / 1024 / 1024));
            }
            else
            {
                return string.Format("Loading complete:{0}KB",
                 Mathf.Floor(downloadedBytes / 1024));
            }
        }
        else
        {
            ulong totalBytes = 0;
            if (downloadProgress > 0 && downloadedBytes > 0)
            {
                // The total is estimated as downloaded divided by progress, and the M-or-KB choice
                // depends on that total. Example: 512,000 bytes at 0.25 give 2,048,000, so the
                // text is "Loading:25%, 0/1M".
                totalBytes = (ulong)(downloadedBytes / downloadProgress);
            }
            if (totalBytes > 0)
            {
                if (totalBytes > 1024 * 1024)
                {
                    return string.Format("Loading:{0}%, {1}/{2}M",
        Mathf.Floor(downloadProgress * 100), Mathf.Floor(downloadedBytes / 1024 / 1024), Mathf.Floor(totalBytes / 1024 / 1024));
                }
                else
                {
                    return string.Format("Loading:{0}%, {1}/{2}KB",
        Mathf.Floor(downloadProgress * 100), Mathf.Floor(downloadedBytes / 1024), Mathf.Floor(totalBytes / 1024));
                }
            }
            else
            {
                return string.Format("Loading:{0}%",
                    Mathf.Floor(downloadProgress * 100));
            }
        }
    }

    /// <summary>
    /// The worker thread writes this value and the timer reads it. ReplaceFiles moves it from
    /// unziping through replace to finish, and error can be set at any step.
    /// </summary>
    private enum UnzipState
    {
        none,
        unziping,
        replace,
        error,
        finish
    }

    /// <summary>
    /// Wraps one file's web request. The timer calls Load to start it, Update on each tick to set
    /// isDone or isError, and Retry after an error.
    /// </summary>
    private class DownloadFile
    {
        public DownloadFile(UpdateFileConfig file, string rootUrl)
        {
            this.config = file;
            // Zip entries are fetched with ".zip" appended unless the path already has it;
            // Path.Combine joins rootUrl and the path.
            if (file.zip && !file.relativePath.EndsWith(ZIP_EXTENSION))
            {
                Url = Path.Combine(rootUrl, file.relativePath + ZIP_EXTENSION);
            }
            else {
                Url = Path.Combine(rootUrl, file.relativePath);
            }
            // The expected size comes from the config, not from the server response.
            TotalBytes = file.size;

        }

        public bool isDone { get; private set; }
        public bool isError { get; private set; }

        private UnityWebRequest request = null;
        private UnityWebRequestAsyncOperation requestAsync = null;

        public string Url { get; private set; }
        public UpdateFileConfig config { get; private set; }

        public string Error
        {
            get
            {
                if (request == null)
                {
                    return null;
                }
                // A transport error takes precedence; if the request succeeded but isError is set,
                // the only cause in Update is a hash mismatch, so that message is returned.
                return request.error ?? (isError ? "file hash mismatch:" + config.relativePath : null);
            }
        }

        public float DownloadProgress
        {
            get
            {
                if (request == null)
                {
                    return 0.0f;
                }
                // Example: 50 of 200 bytes received gives 0.25.
                return (DownloadedBytes * 1.0f / TotalBytes);
            }
        }

        public long TotalBytes { get; private set; }

        public long DownloadedBytes
        {
            get
            {
                if (request == null)
                {
                    return 0;
                }
                // request.downloadedBytes counts only this request's bytes, so the resume offset
                // is added to keep the count relative to the whole file.
                return (long)request.downloadedBytes + AppendBytes;
            }
        }

        /// <summary>
        /// 续传的起始字节
        /// </summary>
        private long AppendBytes = 0;

        /// <summary>
        /// Returns at once if a request already exists. A local file of exact size with a matching
        /// hash is marked done without a request. A shorter non-empty file is resumed. Any other
        /// file is downloaded again from the start and overwritten. Example: size 1000, local 400
        /// sends "bytes=400-" and sets AppendBytes to 400.
        /// </summary>
        public void Load()
        {
            if (request != null)
            {
                return;
            }

            long LoadedBytes = 0;

            //检测当前的下载文件
            string path = GetDownloadFileLocalPath(config);
            if (File.Exists(path))
            {
                FileInfo info = new FileInfo(path);
                if (info.Length == TotalBytes && HashMatches(path))
                {
                    isDone = true;
                    return;
                }
                else if (info.Length < TotalBytes && info.Length > 0)
                {
                    LoadedBytes = info.Length;
                }
            }

            AppendBytes = LoadedBytes;

            request = UnityWebRequest.Get(Url);
            if (LoadedBytes > 0)
            {
                request.SetRequestHeader("Range", "bytes=" + LoadedBytes.ToString() + "-");
                Log.Instance.Info(string.Format("{0}断点续传,文件总大小{1},续传位置{2}", config.relativePath, this.TotalBytes, LoadedBytes));
            }
            // The second argument puts DownloadHandlerFile in append mode only when resuming, so a
            // fresh download replaces any bad local file.
            request.downloadHandler = new DownloadHandlerFile(path, LoadedBytes > 0);
            requestAsync = request.SendWebRequest();
            Log.Instance.Info("开始下载:" + config.relativePath);
        }

        /// <summary>
        /// 已经重试的次数
        /// </summary>
        private int RetryTimes = 0;
        /// <summary>
        /// 最大重试次数
        /// </summary>
        private const int MAX_RETRY_TIMES = 3;

        /// <summary>
        /// 重新尝试下载此文件
        /// </summary>
        /// <returns></returns>
        public bool Retry()
        {
            // MAX_RETRY_TIMES counts retries after the first attempt, so a file gets at most four
            // attempts.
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

                    // The request must be null, or Load would return without starting a new one.
                    // Exceptions while disposing are ignored.
                    request = null;
                }
            }
            catch
            {
            }

            isDone = false;
            isError = false;
            RetryTimes += 1;
            // Load may resume from a partial file, but Update deletes the local file after a
            // reported error, so a retry usually starts from zero.
            Load();
            return true;
        }

        public void Update()
        {
            if (request == null)
            {
                return;
            }

            if (isDone)
            {
                return;
            }

            UnityWebRequest.Result result = request.result;
            if (requestAsync.isDone)
            {
                // Success needs both a successful request and a matching hash. A hash mismatch
                // sets isError, and Error then returns the mismatch text, so the bad file is
                // deleted below as well.
                if (result == UnityWebRequest.Result.Success && HashMatches(GetDownloadFileLocalPath(config)))
                {
                    //文件下载成功完成
                    isDone = true;
                    Log.Instance.Info("完成下载:" + this.config.relativePath);
                }
                else
                {
                    isError = true;
                    //检测下载的文件存在性,如果存在，则清除文件，以便下一次重新下载
                    if (!string.IsNullOrEmpty(Error))
                    {
                        Log.Instance.Info("下载文件时发生错误:" + Error);
                        string path = GetDownloadFileLocalPath(config);
                        if (File.Exists(path))
                        {
                            try
                            {
                                File.Delete(path);
                                Log.Instance.Info("删除下载错误的文件:" + path);
                            }
                            catch { }
                        }
                    }
                }
            }
            else
            {
                //文件下载还未完成
            }
        }

        /// <summary>
        /// 下载的文件与更新列表的hash(文件内容的MD5)是否一致;压缩文件下载的是压缩包,不在此校验
        /// </summary>
        private bool HashMatches(string path)
        {
            // Zip archives pass unconditionally, so for them only the size check in Load applies.
            if (config.zip)
            {
                return true;
            }
            using (var fs = File.OpenRead(path))
            {
                // Convert.ToHexString gives uppercase hex, and the comparison ignores case, so a
                // lowercase config hash still matches.
                return string.Equals(Convert.ToHexString(System.Security.Cryptography.MD5.HashData(fs)), config.hash, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
    #endregion
}
/// <summary>
    /// 文件更新配置
    /// </summary>
public class UpdateFileConfig
{
    /// <summary>
    /// relativePath is the key in Compare and is joined to both the download URL and the local save
    /// directory; hash is compared as MD5 hex for non-zip files.
    /// </summary>
    public string relativePath;
    public string hash;
    /// <summary>
    /// size is the expected byte count of the downloaded file, the archive itself for zip entries,
    /// checked against the local file length and summed into the download total.
    /// </summary>
    public long size;
    public bool zip;
}


/// <summary>
/// Serialized to the temporary JSON file handed to the external updater. sourceDirectory is the
/// download directory with forward slashes, targetDirectory is the install directory, and files
/// holds paths relative to sourceDirectory.
/// </summary>
public class UpdateReplaceFiles
{
    public string sourceDirectory;
    public string targetDirectory;
    public List<string> files;
}
