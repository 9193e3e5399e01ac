/*
 * Checks a remote version.json to decide whether the running build needs updating. If it does, it
 * downloads that version's hash.json, compares it with the bundled hash.json, and hands the
 * changed files to UpdateUtil, showing its progress events as on-screen update text. When the
 * update completes, the app quits and relaunches through a helper command file. A countdown of 10
 * to 89 minutes, held in TimerId, re-runs the check after an up-to-date result or a failed fetch.
 * A separate startup coroutine deletes flagged games and records the ones whose folders could not
 * be removed so they are retried on a later start.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using System.Diagnostics;
using Newtonsoft.Json;
using common;
using lo;

/// <summary>
/// Shape of version.json as read by Newtonsoft. Fields missing from the JSON keep these defaults,
/// so useStandalongUpdater and enableUsbDetect stay true and hideList stays an empty list.
/// </summary>
public class UpdateVersion
{
    /// <summary>
    /// Must parse with System.Version, for example 1.4.2. It is the target of every mode except
    /// testUpdate.
    /// </summary>
    public string version;
    /// <summary>
    /// Replaces version as the target only in testUpdate mode, and only when it is non-empty.
    /// </summary>
    public string testVersion;
    /// <summary>
    /// Deny-list of device IDs, split by SplitDeviceList. It is consulted only when enables is
    /// empty.
    /// </summary>
    public string excepts;
    /// <summary>
    /// Allow-list of device IDs. Whenever it is non-empty it takes precedence over excepts.
    /// </summary>
    public string enables;
    /// <summary>
    /// Turns a lazyUpdate check into a forceUpdate, so the download starts without waiting.
    /// </summary>
    public bool force;
    /// <summary>
    /// Inclusive bounds on the currently installed version, checked only outside testUpdate mode.
    /// An empty string means no bound.
    /// </summary>
    public string minVersion;
    public string maxVersion;
    /// <summary>
    /// Passed unchanged to UpdateUtil.DoUpdateVersion as its last argument.
    /// </summary>
    public bool useStandalongUpdater = true;
	public bool enableUsbDetect = true;
	/// <summary>
	/// Game IDs handed to CommonModel.HideGames on every successful fetch, even when no update
	/// follows.
	/// </summary>
	public List<int> hideList = new List<int>();
}

/// <summary>
/// 检查游戏更新
/// </summary>
public class CheckUpdate : MonoBehaviour {
    /// <summary>
    /// UpdateVersion 的下载目录
    /// </summary>
    public const string HTTP_BASE_URL = "http://update-host.example/";
    public const string FTP_BASE_URL = "ftp://www.update-host.example/";

    /// <summary>
    /// Overwritten by every CheckAndUpdateVersion call. A timer-triggered check passes no domain,
    /// so it goes back to the default host.
    /// </summary>
    private string SpecifyDomain;

    /// <summary>
    /// Captures the host after "://": letters, digits, underscore, dot and hyphen. Matching stops
    /// at a colon, so a port in the URL is not part of the host.
    /// </summary>
    private Regex DomainReg = new Regex(@"://([\w.-]+)");

    public string BaseHttpUrl
    {
        get
        {
            if (string.IsNullOrEmpty(SpecifyDomain))
            {
                return HTTP_BASE_URL;
            }
            return DomainReg.Replace(HTTP_BASE_URL, "://" + SpecifyDomain);
        }
    }

    public string BaseFtpUrl
    {
        get
        {
            if (string.IsNullOrEmpty(SpecifyDomain))
            {
                return FTP_BASE_URL;
            }
            return DomainReg.Replace(FTP_BASE_URL, "://" + SpecifyDomain);
        }
    }

    public static CheckUpdate Instance { get; private set; }

    /// <summary>
    /// 最新版本
    /// </summary>
    public string NewVersion { get; private set; }
    /// <summary>
    /// Size of the pending update in megabytes. It is 0 when already up to date or when the hash
    /// fetch fails.
    /// </summary>
    public float NewVersionSize { get; private set; }

    public string UpdateVersionBaseUrl
    {
        get
        {
            return this.BaseHttpUrl + "UpdateVersion";
        }
    }

    /// <summary>
    /// Last state reported by UpdateUtil.onUpdateState. OnUpdateVersionProgress reads it to choose
    /// between the unzip and update labels.
    /// </summary>
    private UpdateState CurrentUpdateState;

    protected void Awake()
    {
        // Whichever CheckUpdate instance runs Awake last becomes the static Instance.
        Instance = this;
        // Runs CheckSteamLauncher after a delay of 2, in the same seconds unit that AddTimer uses.
        // It is scheduled here, before the LocalTest guard in Start, so it runs in local test mode
        // too.
        TimerUtils.getInstance().setCountdown(2, CheckSteamLauncher, null, 1, 1);
    }

    private void Start()
    {
        // Local test mode skips the version check, the periodic timer and the deletion sweep.
        if (HttpRequest.LocalTest)
        {
            return;
        }
        StartCoroutine(DelayToCheckVersion());
        // Arms the periodic check before the first check finishes. AddTimer ignores calls while
        // TimerId is set, so later calls from that check do not stack a second timer.
        AddTimer();
        StartCoroutine(DelayToCheckDeleteGame());
    }

    private IEnumerator DelayToCheckVersion()
    {
        yield return new WaitForSeconds(3);
        // The startup check is lazy: it only records NewVersion and NewVersionSize unless
        // version.json forces the update or a partial download already exists.
        CheckAndUpdateVersion(UpdateMode.lazyUpdate);
    }

    /// <summary>
    /// Public entry point. Leaving domain null resets the host to the default.
    /// </summary>
    public void CheckAndUpdateVersion(UpdateMode mode, string domain=null)
    {
        SpecifyDomain = domain;
        // Returns while UpdateUtil reports an update in progress. SpecifyDomain has already been
        // replaced by then.
        if (UpdateUtil.Updating) return;
        // Clears the previous result so readers do not see a stale version while the new request
        // runs.
        if (!string.IsNullOrEmpty(NewVersion))
        {
            NewVersion = null;
            NewVersionSize = 0;
        }
        StartCoroutine(LoopCheckUpdateVersion(mode));
    }

    /// <summary>
    /// Fetches version.json, picks the target version, and applies the hideList and USB flag. It
    /// then filters by version order, min/max bounds and device lists, fetches hash.json, and
    /// either records the size, waits, or calls UpdateUtil.DoUpdateVersion. Only the up-to-date
    /// exit and the failure exits call AddTimer again.
    /// </summary>
    private IEnumerator LoopCheckUpdateVersion(UpdateMode mode)
    {
        string versionUrl = Path.Combine(this.UpdateVersionBaseUrl, "version.json");
        Log.Instance.Info("当前版本:v" + UpdateUtil.CurrentVersion);
        using UnityWebRequest requestVersion = UnityWebRequest.Get(versionUrl);
        yield return requestVersion.SendWebRequest();
        UpdateVersion updateVersion = null;
        // A failed request with an empty error string falls through with updateVersion still null,
        // so it takes the same retry path.
        if (requestVersion.result == UnityWebRequest.Result.Success)
        {
            string versionResultText = requestVersion.downloadHandler.text;
            Log.Instance.Info(versionResultText);
            try
            {
                updateVersion = JsonConvert.DeserializeObject<UpdateVersion>(versionResultText);
            }
            catch (Exception e)
            {
                Log.Instance.Info("更新版本配置格式出错:"+e.Message);
            }
        }
        else if (!string.IsNullOrEmpty(requestVersion.error))
        {
            Log.Instance.Info("检查版本出错:" + requestVersion.error);
        }
        // On a network or JSON failure, re-arm the periodic check and stop.
        if(updateVersion==null)
        {
            AddTimer();
            yield break;
        }
        var currentVersion = new Version(UpdateUtil.CurrentVersion);
        var checkVersion = new Version(updateVersion.version);
        if (mode==UpdateMode.testUpdate && !string.IsNullOrEmpty(updateVersion.testVersion))
        {
            checkVersion = new Version(updateVersion.testVersion);
        }
        // Set before the version comparison, so NewVersion holds the remote version even when no
        // update is needed.
        NewVersion = checkVersion.ToString();
        // These three side effects run on every successful fetch, before any filtering decides
        // whether to update.
        EnableUsbDetect = updateVersion.enableUsbDetect;
        HttpRequest.Instance.RequestPostAllGameList();
        CommonModel.getInstance().HideGames(updateVersion.hideList);
        // For example, with 1.2.0 installed, remote 1.2.0 counts as up to date in lazy mode but is
        // reinstalled in testUpdate mode. Remote 1.1.9 is up to date in every mode. Note that
        // System.Version treats missing parts as -1, so "1.2" compares lower than "1.2.0".
        if (checkVersion<currentVersion || (checkVersion==currentVersion&& mode!=UpdateMode.testUpdate))
        {
            NewVersionSize = 0;
            Log.Instance.Info("检查版本:已经是最新版本v" + UpdateUtil.CurrentVersion);
            AddTimer();
            yield break;
        }
        //检查min和max 版本
        Version minVersion = null;
        Version maxVersion = null;
        if(mode!=UpdateMode.testUpdate)
        {
            if(!string.IsNullOrEmpty(updateVersion.minVersion))
            {
                minVersion = new Version(updateVersion.minVersion);
            }
            if(!string.IsNullOrEmpty(updateVersion.maxVersion))
            {
                maxVersion = new Version(updateVersion.maxVersion);
            }
            // The bounds are inclusive. Installed 1.0.5 with minVersion 1.1.0 stops here. This
            // exit does not call AddTimer, so this run schedules no further periodic check.
            if(minVersion != null && currentVersion < minVersion)
            {
                Log.Instance.Info(string.Format("版本{0}限于{1} - {2}允许更新，当前版本{3}不符合，取消更新", updateVersion.version, minVersion, maxVersion, currentVersion));
                yield break;
            }
            if(maxVersion!=null && currentVersion > maxVersion)
            {
                Log.Instance.Info(string.Format("版本{0}限于{1} - {2}允许更新，当前版本{3}不符合，取消更新", updateVersion.version, minVersion, maxVersion, currentVersion));
                yield break;
            }
        }
        // The block is entered when an allow-list applies outside testUpdate mode, or when any
        // deny-list exists. Once inside, a non-empty enables still wins over excepts, even in
        // testUpdate mode.
        if((mode!=UpdateMode.testUpdate && !string.IsNullOrEmpty(updateVersion.enables))||!string.IsNullOrEmpty(updateVersion.excepts))
        {
            string deviceId = CommonModel.getInstance().DeviceId;
            if(string.IsNullOrEmpty(deviceId))
            {
                // The device ID may not be available yet, so it polls up to three times, 5 seconds
                // apart, for at most 15 seconds.
                for(int i=0;i<3;i++)
                {
                    yield return new WaitForSeconds(5);
                    deviceId = CommonModel.getInstance().DeviceId;
                    if (!string.IsNullOrEmpty(deviceId)) break;
                }
            }
            if(string.IsNullOrEmpty(deviceId))
            {
                Log.Instance.Info("未获取到维码器设备id,取消更新检查");
                yield break;
            }
            if(!string. IsNullOrEmpty(updateVersion.enables))
            {
                var enableList = SplitDeviceList(updateVersion.enables);
                // An enables value with no word characters produces an empty list and places no
                // restriction.
                if(enableList.Count>0 && !enableList.Contains(deviceId))
                {
                    Log.Instance.Info(string.Format("当前设备{0}不在允许更新列表中,取消更新检查", deviceId));
                    yield break;
                }
            }
            else if(!string.IsNullOrEmpty(updateVersion.excepts))
            {
                var exceptList = SplitDeviceList(updateVersion.excepts);
                if(exceptList.Count>0 && exceptList.Contains(deviceId))
                {
                    Log.Instance.Info(string.Format("当前设备{0}在禁止更新列表中,取消更新检查",deviceId));
                    yield break;
                }
            }
            
        }
        if(updateVersion.force && mode==UpdateMode.lazyUpdate)
        {
            mode = UpdateMode.forceUpdate;
        }
        Log.Instance.Info(string.Format("发现新版本v{0},检查更新包...", checkVersion.ToString()));
        // Update files live under UpdateVersion/<version>/, with hash.json next to the Update
        // folder.
        string hashFileUrl = Path.Combine(this.UpdateVersionBaseUrl, string.Format("{0}/hash.json", checkVersion.ToString()));
        using UnityWebRequest requestHash = UnityWebRequest.Get(hashFileUrl);
        string hashFileName = "hash.json";
        string tempHashLocalPath = Path.Combine(Application.temporaryCachePath, hashFileName);
        // DownloadHandlerFile writes the response straight to the temporary cache path, replacing
        // any earlier copy.
        requestHash.downloadHandler = new DownloadHandlerFile(tempHashLocalPath);
        yield return requestHash.SendWebRequest();
        if (requestHash.result == UnityWebRequest.Result.Success)
        {
            string jsonStr = File.ReadAllText(tempHashLocalPath);
            
            // The hash.json bundled in StreamingAssets describes the installed files.
            // UpdateUtil.Compare returns the list of entries to download.
            UpdateFileConfig[] beforeFileConfig = JsonConvert.DeserializeObject<UpdateFileConfig[]>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, hashFileName)));
            UpdateFileConfig[] updateFileConfig = JsonConvert.DeserializeObject<UpdateFileConfig[]>(jsonStr);
            List<UpdateFileConfig> updateFileList = UpdateUtil.Compare(beforeFileConfig, updateFileConfig);
            if(updateFileList.Count>0)
            {
                string updateVersionDownload = Path.Combine(UpdateVersionBaseUrl, string.Format("{0}/Update", checkVersion.ToString()));
                float totalSize = CalculateUpdateFileTotalSize(checkVersion.ToString(), updateFileList);
                NewVersionSize = totalSize;
                string downloadDirectory = UpdateUtil.GetDownloadLocalSaveDirectory(checkVersion.ToString());
                // An existing download folder for this version means an earlier update started.
                // testUpdate deletes it so everything is fetched again. Any other mode is promoted
                // to forceUpdate so the download resumes.
                if (Directory.Exists(downloadDirectory))
                {
                    if(mode==UpdateMode.testUpdate)
                    {
                        Log.Instance.Info(string.Format("测试更新时，需删除已下载的更新包：{0}", checkVersion.ToString()));
                        try
                        {
                            Directory.Delete(downloadDirectory, true);
                            Log.Instance.Info("已下载的更新包删除成功");
                        }
                        catch(System.Exception e)
                        {
                            Log.Instance.Info("尝试删除已下载的更新包出错："+e.Message);
                        }
                    }
                    else if (mode!=UpdateMode.forceUpdate)
                    {
                        mode = UpdateMode.forceUpdate;
                        Log.Instance.Info(string.Format("发现正在更新的新版本v{0},继续更新", checkVersion.ToString()));
                    }
                    
                }
                // A lazy check ends here, having set NewVersion and NewVersionSize for other code
                // to read.
                if (mode==UpdateMode.lazyUpdate)
                {
                    yield break;
                }
                // Outside forced and test modes, an update larger than 10 MB only shows a waiting
                // message and does not start.
                if (totalSize>10 && mode!=UpdateMode.forceUpdate && mode!=UpdateMode.testUpdate)
                {
                    CommonModel.getInstance().SetUpdateText("waiting for update");
                    yield break;
                }
                // Removing before adding keeps each handler subscribed once, even after repeated
                // update runs.
                RemoveUpdateVersionListener();
                AddUpdateVersionListener();
                UpdateUtil.DoUpdateVersion(checkVersion.ToString(), 
                    updateVersionDownload, 
                    updateFileList,updateVersion.useStandalongUpdater);
            }
            else
            {
                // No files differ, so nothing is downloaded. This exit also does not call
                // AddTimer.
                Log.Instance.Info(string.Format("发现新版本v{0},但未检测到有文件需要更新",checkVersion.ToString()));
            }

        }
        else if (!string.IsNullOrEmpty(requestHash.error))
        {
            // A hash fetch failure resets the size and re-arms the periodic check.
            NewVersionSize = 0;
            Log.Instance.Info(string.Format("检查v{0}版本文件hash出错:",checkVersion.ToString()) + requestHash.error);
            AddTimer();
            yield break;
        }
    }

    /// <summary>
    /// Splits on every run of non-word characters and uppercases each piece. For example, "ab12,
    /// cd-34" becomes AB12, CD, 34, because the hyphen also splits.
    /// </summary>
    private List<string> SplitDeviceList(string str)
    {
        List<string> list = new List<string>();
        var matches = new Regex(@"\w+",RegexOptions.IgnoreCase).Matches(str);
        for(int i=0;i<matches.Count;i++)
        {
            Match match = matches[i];
            list.Add(match.Groups[0].Value.Trim().ToUpper());
        }
        return list;
    }

    private float CalculateUpdateFileTotalSize(string newVersion, List<UpdateFileConfig> updateFileList)
    {
        long totalSize = 0;
        foreach(var file in updateFileList)
        {
            totalSize += file.size;
        }
        // Converts bytes to megabytes. For example, 15,728,640 bytes becomes 15.00.
        float totalM = (totalSize * 1.0f / 1024 / 1024);
        Log.Instance.Info(string.Format("发现新版本v{0},有{1}个文件需要更新,共{2}M", newVersion, updateFileList.Count, totalM.ToString("f2")));
        return totalM;
    }

    private void AddUpdateVersionListener()
    {
        UpdateUtil.onUpdateError += OnUpdateVersionError;
        UpdateUtil.onDownloadProgress += OnUpdateVersionDownloadProgress;
        UpdateUtil.onUpdateProgress += OnUpdateVersionProgress;
        UpdateUtil.onUpdateState += OnUpdateVersionState;
    }
    private void RemoveUpdateVersionListener()
    {
        UpdateUtil.onUpdateError -= OnUpdateVersionError;
        UpdateUtil.onDownloadProgress -= OnUpdateVersionDownloadProgress;
        UpdateUtil.onUpdateProgress -= OnUpdateVersionProgress;
        UpdateUtil.onUpdateState -= OnUpdateVersionState;
    }

    /// <summary>
    /// The index is shown 1-based. Progress events arriving in any state other than unzip or update
    /// change nothing.
    /// </summary>
    private void OnUpdateVersionProgress(int current, int total)
    {
        if(this.CurrentUpdateState==UpdateState.unzip)
        {
            CommonModel.getInstance().SetUpdateText(string.Format("unziping:{0}/{1}", current + 1, total));
        }
        else if(this.CurrentUpdateState == UpdateState.update)
        {
            CommonModel.getInstance().SetUpdateText(string.Format("updating:{0}/{1}", current + 1, total));
        }
    }
    /// <summary>
    /// Shows the error text and uploads the log file tagged as an update failure.
    /// </summary>
    private void OnUpdateVersionError(string error)
    {
        CommonModel.getInstance().SetUpdateText(error);
        HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.update_fail);
    }

    private void OnUpdateVersionFailureConfirm(int flags)
    {
    }

    private void OnUpdateVersionState(UpdateState state)
    {
        // The state is stored before the switch so that later progress events pick the matching
        // label.
        this.CurrentUpdateState = state;
        switch(state)
        {
            case UpdateState.download:
                CommonModel.getInstance().SetUpdateText("downloading...");
                break;
            case UpdateState.unzip:
                CommonModel.getInstance().SetUpdateText("unziping..");
                break;
            case UpdateState.update:
                CommonModel.getInstance().SetUpdateText("updating...");
                break;
            case UpdateState.complete:
                CommonModel.getInstance().SetUpdateText("finish");
                // A non-forced restart may decline, in which case the text stays "finish" and the
                // app keeps running.
                RestartGame();
                break;
        }
    }

    private void OnUpdateVersionDownloadProgress(float progress, ulong downloadBytes)
    {
        CommonModel.getInstance().SetUpdateText(UpdateUtil.GetDownloadProgressText(progress, downloadBytes));
    }

    /// <summary>
    /// Without force, the restart is refused while a user is signed in or while a UsbUpdateGame
    /// reports it is updating.
    /// </summary>
    public void RestartGame(bool force=false)
    {
        if(!force)
        {
            if (CommonModel.getInstance().User != null)
            {
                Log.Instance.Info("有玩家在线，取消重启游戏大厅");
                return;
            }
            var updateGame = GameObject.FindObjectOfType<UsbUpdateGame>();
            if (updateGame != null && updateGame.IsUpdating)
            {
                Log.Instance.Info("正在烤盘更新游戏，取消重启游戏大厅");
                return;
            }
        }

        Log.Instance.Info("重启游戏大厅");
        // Only sets the flag and quits. The relaunch itself happens in OnApplicationQuit.
        restartGame = true;
        Application.Quit();
    }
    private bool restartGame;
    /// <summary>
    /// Runs on every quit, but the relaunch happens only when RestartGame set the flag. The flag is
    /// cleared first so it triggers once.
    /// </summary>
    private void OnApplicationQuit()
    {
        if(restartGame)
        {
            restartGame = false;
            DelayToStartGameByCmd();
        }

    }

    private void DelayToStartGameByCmd()
    {
        // Expects delay2start.cmd next to the running executable. If the file is absent, the
        // process just quits without relaunching.
        string cmdPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "delay2start.cmd");
        if (!File.Exists(cmdPath)) return;
        Process.Start(new ProcessStartInfo()
        {
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            FileName = cmdPath
        });
        ProcessGuard.Kill();
    }

    #region 定时检查更新

    private int TimerId;
    private void AddTimer()
    {
        // Random.Range on integers excludes its upper bound, so the delay is 600 to 5340 seconds.
        int delay = UnityEngine.Random.Range(10, 90) * 60;//10分钟~89分钟
        // Only one countdown is kept. TimerOverHandler clears TimerId before checking so the next
        // check can re-arm it.
        if (TimerId == 0)
        {
            TimerId=TimerUtils.getInstance().setCountdown(delay, TimerOverHandler, null, 1, 1);
        }
    }
    /// <summary>
    /// Cancels the pending countdown, if any, and clears TimerId so AddTimer can schedule again.
    /// </summary>
    private void RemoveTimer()
    {
        if (TimerId > 0)
        {
            TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }
    private void TimerOverHandler()
    {
        TimerId = 0;
        this.CheckAndUpdateVersion(UpdateMode.lazyUpdate);
    }
    #endregion

    #region 定时检查删除游戏
    private Coroutine CoroutineDeleteGame = null;
    /// <summary>
    /// An explicit DeleteGameList from settings takes priority. Otherwise the sweep retries the IDs
    /// that LoopDeleteGames stored through PlayerRefUtils.SetInvalidGames.
    /// </summary>
    private IEnumerator DelayToCheckDeleteGame()
    {
        yield return new WaitForSeconds(2);
        var deleteGameList = LocalDataUtil.GameSettingFilter.DeleteGameList;
        List<int> deleteGames = new List<int>();
        if (deleteGameList != null && deleteGameList.Count > 0)
        {
            foreach (var game in deleteGameList)
            {
                deleteGames.Add(game.id);
            }
        }
        if (deleteGames.Count > 0)
        {
            CommonModel.getInstance().DeleteGames(deleteGames);
        }
        else
        {
            HashSet<int> gameIds = new HashSet<int>();
            var invalidGames = PlayerRefUtils.GetInvalidGames();
            if (invalidGames.Count>0)
            {
                foreach(var id in invalidGames)
                {
                    // IDs of 0 or below are dropped before deletion.
                    if (id > 0)
                    {
                        gameIds.Add(id);
                    }
                }
                
            }
            if (gameIds.Count > 0)
            {
                Log.Instance.Info("Check Delete Game");
                DeleteGames(gameIds);
            }
        }
    }

    /// <summary>
    /// IDs with no GameSetting are skipped. If none remain, any running sweep is left untouched.
    /// </summary>
    public void DeleteGames(HashSet<int> idList)
    {
        List<GameSetting> gameList = new List<GameSetting>();
        foreach (var gameId in idList)
        {
            GameSetting setting = LocalDataUtil.GetGameSettingById(gameId);
            if (setting != null)
            {
                gameList.Add(setting);
            }
        }
        if (gameList.Count > 0)
        {
            if (CoroutineDeleteGame != null)
            {
                // Stopping a running sweep discards its failure list, because that list is saved
                // only at the end of LoopDeleteGames.
                StopCoroutine(CoroutineDeleteGame);
            }
            CoroutineDeleteGame = StartCoroutine(LoopDeleteGames(gameList));
        }
    }
    /// <summary>
    /// 不删除数据库游戏数据，防止已领取的游戏无法二次下载
    /// </summary>
    /// <param name="gameList"></param>
    /// <returns></returns>
    private IEnumerator LoopDeleteGames(List<GameSetting> gameList)
    {
        yield return new WaitForSeconds(1);
        List<int> failDeleteGames = new List<int>();
        bool gameListDirty = false;
        for (int i = 0; i < gameList.Count; i++)
        {
            GameSetting gameLo = gameList[i];
            string iconPath = Path.Combine(GameIconCache.GameResPath, string.Format("{0}.jpg", gameLo.id));
            string mp4Path = Path.Combine(GameIconCache.GameResPath, string.Format("{0}.mp4", gameLo.id));

            Log.Instance.Info("Delete Game:" + gameLo.id);
            // Yielding between file operations spreads the disk work across frames.
            yield return 0;
            try
            {
                if (File.Exists(iconPath))
                {
                    File.Delete(iconPath);
                }
                if (File.Exists(mp4Path))
                {
                    File.Delete(mp4Path);
                }
            }
            catch { }
            yield return 0;

            string appData = gameLo.appData.Trim();
            if (!string.IsNullOrEmpty(appData))
            {
                try
                {
                    if (Directory.Exists(appData))
                    {
                        Directory.Delete(appData, true);
                    }
                }
                catch (Exception e)
                {
                    Log.Instance.Info("Delete Game AppData Fail:" + gameLo.id);
                    Log.Instance.Info(e.Message);
                }
                yield return 0;
            }

            // Directory.Exists returns false for a null folder, so a game without a unique folder
            // has nothing deleted here.
            string folder = GetGameFolder(gameLo.id);
            try
            {
                if (Directory.Exists(folder))
                {
                    // Set before the delete attempt, so the game list is marked dirty even when
                    // the deletion then fails.
                    gameListDirty = true;
                    TryDeleteReadOnlyFileByGame(gameLo, folder);
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception e)
            {
                // Only folder failures are retried later. Icon, app data and cache failures are
                // only logged.
                failDeleteGames.Add(gameLo.id);
                Log.Instance.Info("Delete Game Fail:" + gameLo.id);
                Log.Instance.Info(e.Message);

            }
            yield return 0;
            string cachePath = NewGameUpdateUtil.GetDownloadLocalSaveDirectory(gameLo.id);
            try
            {
                if (Directory.Exists(cachePath))
                {
                    Directory.Delete(cachePath, true);
                }
            }
            catch (Exception e)
            {
                Log.Instance.Info("Delete Game Cache Fail:" + gameLo.id);
                Log.Instance.Info(e.Message);
            }
            yield return 0;
        }
        this.CoroutineDeleteGame = null;
        //部分烤盘上游戏文件被禁止删除，只能不断重试
        Log.Instance.Info("保存待删除游戏列表:" + failDeleteGames.Count);
        if (gameListDirty)
        {
            PlayerRefUtils.GameListDirty = true;
        }
        // Hands over the folder failures, possibly none, which DelayToCheckDeleteGame reads back
        // through GetInvalidGames.
        PlayerRefUtils.SetInvalidGames(failDeleteGames);
    }

    /// <summary>
    /// 加密包导致只读文件不能删除
    /// </summary>
    /// <param name="game"></param>
    /// <param name="folder"></param>
    private void TryDeleteReadOnlyFileByGame(GameSetting game, string folder)
    {
        // Only these two game IDs have specific files cleared of ReadOnly before the folder
        // delete.
        if (game.id == 1031)
        {
            string filePath = System.IO.Path.Combine(folder, "flt.ini");
            TryDeleteReadOnlyFile(filePath);
            filePath = System.IO.Path.Combine(folder, "steamclient64.dll");
            TryDeleteReadOnlyFile(filePath);
            filePath = System.IO.Path.Combine(folder, "steam_api64.dll");
            TryDeleteReadOnlyFile(filePath); 
        }
        else if (game.id == 1153)
        {
            string filePath = System.IO.Path.Combine(folder, "版权声明.doc");
            TryDeleteReadOnlyFile(filePath);
        }
    }
    private void TryDeleteReadOnlyFile(string filePath)
    {
        if (System.IO.File.Exists(filePath))
        {
            try
            {
                // Clears only the ReadOnly bit and keeps the other attributes, so the following
                // delete is not blocked by that flag.
                System.IO.File.SetAttributes(filePath, System.IO.File.GetAttributes(filePath) & (~System.IO.FileAttributes.ReadOnly));
                System.IO.File.Delete(filePath);
            }
            catch
            {
                Log.Instance.Info("Delete File Fail:"+ filePath);
            }
        }
        else
        {
            Log.Instance.Info("Can Not Delete File, Not Exists:" + filePath);
        }
    }
    /// <summary>
    /// 找到游戏在硬盘中存放的目录(公共游戏中不应有多个相同游戏(游戏名称不同也要算))
    /// </summary>
    public string GetGameFolder(int gameId, string exePath = null)
    {
        // Walks the exe path one directory level at a time and returns the first prefix that no
        // other game's exe starts with. For D:/Games/Pack/A/a.exe it tests D:/Games, then
        // D:/Games/Pack, then D:/Games/Pack/A. If every prefix is shared, or the path has fewer
        // than two slashes, it returns null.
        var gameList = LocalDataUtil.GetAllGameSetting();

        // Removes line breaks from the stored exe field before the backslashes are normalised to
        // slashes.
        Regex reg = new Regex("\\n", RegexOptions.Multiline);
        if (exePath == null)
        {
            var game = LocalDataUtil.GetGameSettingById(gameId);
            exePath = reg.Replace(game.exe.Trim(), "").Replace(@"\", "/");
        }
        int idx = exePath.IndexOf("/");
        string folder = null;
        while (idx > -1)
        {
            idx = exePath.IndexOf("/", idx + 1);
            if (idx == -1)
            {
                break;
            }
            if (!IsCommonGameFolder(gameId, exePath.Substring(0, idx), gameList))
            {
                folder = exePath.Substring(0, idx);
                break;
            }
        }
        return folder;
    }

    /// <summary>
    /// True when any other game's exe path, with backslashes turned into slashes, begins with the
    /// given prefix.
    /// </summary>
    private bool IsCommonGameFolder(int gameId, string path, List<GameSetting> allGameList)
    {
        for (int i = 0; i < allGameList.Count; i++)
        {
            if (allGameList[i].id != gameId && allGameList[i].exe.Replace(@"\", "/").StartsWith(path))
            {
                return true;
            }
        }
        return false;
    }

    #endregion
    /// <summary>
    /// Updated from version.json on each successful check. It stays true until the first check
    /// succeeds.
    /// </summary>
    public bool EnableUsbDetect = true;

    /// <summary>
    /// Derives the process name from the launcher exe's file name without extension. It starts the
    /// launcher only if no process with that name is running.
    /// </summary>
    public void CheckSteamLauncher()
    {
        GameSetting gameSetting = LocalDataUtil.GetGameSettingById(CommonModel.STEAM_GAME_ID);
        if (gameSetting == null)
        {
            return;
        }
        Log.Instance.Info("检查 Steam 启动器进程");
        if (!System.IO.File.Exists(gameSetting.exe))
        {
            Log.Instance.Info("Steam 启动器文件不存在："+gameSetting.exe);
            return;
        }
        string name = System.IO.Path.GetFileNameWithoutExtension(gameSetting.exe);
        bool isRunning=false;
        try
        {
            // Matches any process with the same name, not only one started from this path.
            var processes = Process.GetProcessesByName(name);
            if (processes.Length > 0)
            {
                isRunning = true;
            }
        }
        catch (Exception e)
        {
            Log.Instance.Info("检查 Steam 启动器进程时发生错误："+e.Message);
        }
        if(isRunning)
        {
            Log.Instance.Info("Steam 启动器已经在运行");
            return;
        }
        Log.Instance.Info("Steam 启动器未运行，尝试启动...");
        try
        {
            var p = Process.Start(gameSetting.exe);
            Log.Instance.Info("已启动："+p.ProcessName );
        }
        catch(Exception e)
        {
            Log.Instance.Info("尝试启动 Steam 进程失败："+e.Message);
        }
    }
}
