/*
 * Polls a remote games.json listing at intervals, applies its delete list, and starts downloading
 * the first enabled game that is not already installed. Start waits eight seconds before the first
 * check and also arms a random countdown. Every exit of a check calls AddTimer, and
 * TimerOverHandler clears the timer id and checks again, so only one countdown is pending at a
 * time. The game list and the delete list are acted on only when MD5 hashes computed here match
 * the ones in the config. While NewGameUpdateUtil runs a download, its events drive status text
 * through CommonModel, and completion refreshes the game list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using common;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;


public class CheckUpdateNewGame : MonoBehaviour
{
    /// <summary>
    /// Hash of the last delete list applied; a config whose hashDelete equals it is skipped, so the
    /// same games are not deleted on every poll.
    /// </summary>
    private string LatestDeleteHash;
    /// <summary>
    /// Last stage reported by NewGameUpdateUtil; OnUpdateGameProgress uses it to choose the
    /// progress format.
    /// </summary>
    private UpdateState CurrentUpdateState;
    /// <summary>
    /// Id of the pending countdown, 0 when none; AddTimer only arms a new one while this is 0.
    /// </summary>
    int TimerId=0;

    public static CheckUpdateNewGame Instance { get; private set; }

    protected void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // In local test mode neither the first check nor the countdown is started.
        if (HttpRequest.LocalTest) return;

        StartCoroutine(DelayToCheckVersion());
        // Because this arms the countdown, the AddTimer calls at the end of the first check find
        // TimerId nonzero and leave this countdown in place.
        AddTimer();
    }

    IEnumerator DelayToCheckVersion()
    {
        yield return new WaitForSeconds(8f);
        CheckDownloadNewGame();
    }

    /// <summary>
    /// 检查下载新游戏
    /// </summary>
    /// <param name="newGameId"></param>
    public void CheckDownloadNewGame(int newGameId=0)
    {
        // A newGameId above 0 asks for that one game, while 0 runs the normal scan. While either
        // updater is busy, the check is deferred to the next countdown rather than run alongside
        // it.
        if (UpdateUtil.Updating || NewGameUpdateUtil.Updating)
        {
            AddTimer();
            return;
        }

        StartCoroutine(LoopCheckDownloadNewGame(newGameId));
    }

    IEnumerator LoopCheckDownloadNewGame(int newGameId)
    {
        string updateUrl = System.IO.Path.Combine("http://games.example/", "NewGame", "games.json");
        using UnityWebRequest requestVersion = UnityWebRequest.Get(updateUrl);
        yield return requestVersion.SendWebRequest();
        GameFtpConfig newGameConfig = null;
        if(requestVersion.result== UnityWebRequest.Result.Success)
        {
            string json = requestVersion.downloadHandler.text;
            try
            {
                newGameConfig = JsonConvert.DeserializeObject<GameFtpConfig>(json);
            }
            catch(Exception ex)
            {
                Log.Instance.Info("游戏更新配置格式出错:" + ex.Message);
            }
        }
        else if (!string.IsNullOrEmpty(requestVersion.error))
        {
            Log.Instance.Info("检查游戏更新配置出错:" + requestVersion.error);
        }
        // Reached on network failure, bad JSON or an empty body that deserializes to null; each
        // case waits for the next countdown.
        if (newGameConfig == null)
        {
            AddTimer();
            yield break;
        }

        //需要删除的游戏
        if (newGameConfig.deletes != null && newGameConfig.deletes.Count>0 && newGameConfig.hashDelete!=LatestDeleteHash)//需要删除的游戏
        {
            // The deletes are applied only if this recomputed hash equals hashDelete. Example:
            // deletes [3, 7] builds "@2997$@6993$2" before MD5.
            string deleteHash = GetGameDeleteListHash(newGameConfig.deletes);
            if (newGameConfig.hashDelete == deleteHash)
            {
                LatestDeleteHash = deleteHash;
                CommonModel.getInstance().DeleteGames(newGameConfig.deletes);
            }
            else
            {
                Log.Instance.Info("游戏更新配置文件Delete Hash匹配失败");
            }
        }

        //补充了Hash验证
        string gameHash = GetGameListHash(newGameConfig.games);
        // GetGameListHash returns an empty string for a null or empty list, and hash defaults to
        // empty, so a config without games passes here and stops at the no-games check below.
        // Example: id 5, size 100, enabled appends "495900True".
        if (newGameConfig.hash != gameHash)
        {
            Log.Instance.Info("游戏更新配置文件Hash匹配失败");
            Log.Instance.Info("Current:" + newGameConfig.hash);
            Log.Instance.Info("Actual:" + gameHash);
            AddTimer();
            yield break;
        }
        //后台没开
        if (!newGameConfig.enable && newGameId==0)
        {
            Log.Instance.Info("检查游戏在线下载,在线下载未开启");
            AddTimer();
            yield break;
        }

        //没有新游戏
        if (newGameConfig.games == null || newGameConfig.games.Count == 0)
        {
            Log.Instance.Info("没有可以下载的游戏");
            AddTimer();
            yield break;
        }

        List <int> enableGames = new List<int>();
        for (int i = 0; i < newGameConfig.games.Count; i++)
        {
            if (newGameConfig.games[i].enable)
            {
                enableGames.Add(newGameConfig.games[i].id);
            }
        }
        Log.Instance.Info($"发现{newGameConfig.games.Count}个新游戏,其中{enableGames.Count}个游戏可下载");
        // A requested game replaces the candidate list even if its own enable flag is false, as
        // long as the config lists it.
        if (newGameId>0)
        {
            var game = newGameConfig.games.Find(item=>item.id==newGameId);
            if(game!=null)
            {
                enableGames.Clear();
                enableGames.Add(newGameId);
            }
            else//没找到
            {
                AddTimer();
                yield break;
            }
        }
        else
        {
            // A game whose download was started earlier is moved to the front so it is tried
            // first.
            int downLoadingId = PlayerRefUtils.DownloadingGameId;
            if(downLoadingId>0 && enableGames.Contains(downLoadingId))
            {
                enableGames.Remove(downLoadingId);
                enableGames.Insert(0, downLoadingId);
            }
        }

        int gameId = 0;
        for (int i = 0; i < enableGames.Count; i++)
        {
            gameId = enableGames[i];
            // Games already recorded as downloaded whose exe is present are skipped.
            if (CheckGameIsExist(gameId))
            {
                continue;
            }
            string updateGameUrl = System.IO.Path.Combine("http://games.example/", "NewGame", gameId.ToString(), "files.json");
            using UnityWebRequest requestGameFile = UnityWebRequest.Get(updateGameUrl);
            yield return requestGameFile.SendWebRequest();
            if (requestGameFile.result == UnityWebRequest.Result.Success)
            {
                string json = requestGameFile.downloadHandler.text;
                GameFileData gameFileData = null;
                try
                {
                    gameFileData = JsonConvert.DeserializeObject<GameFileData>(json);
                }
                catch(Exception ex)
                {
                    Log.Instance.Info("游戏文件配置出错:" + ex.Message);
                }
                // A manifest with no files is passed over, and the loop moves on to the next
                // candidate.
                if (gameFileData!=null && gameFileData.files != null && gameFileData.files.Count != 0)
                {
                    // Removing before adding keeps each handler subscribed once across repeated
                    // downloads, because removing a handler that is not attached does nothing.
                    RemoveUpdateGameListener();
                    AddUpdateGameListener();
                    // Recording the id lets a later scan put this game first again.
                    PlayerRefUtils.DownloadingGameId = gameId;
                    Log.Instance.Info($"开始下载新游戏:{gameId}");
                  
                    NewGameUpdateUtil.DoUpdateGame(gameId,gameFileData.files);
                    AddTimer();
                    // Only one game is started per check; the remaining candidates wait for a
                    // later countdown.
                    yield break;//下载新游戏
                }
            }
            else if (!string.IsNullOrEmpty(requestGameFile.error))
            {
                Log.Instance.Info($"检查{gameId}游戏文件清单出错:" + requestGameFile.error);
            }
        }

        // Reached when every candidate is installed or lacks a usable manifest.
        Log.Instance.Info("未发现可更新游戏");
        AddTimer();
    }

    string GetGameListHash(List<GameFtpItem> gameList)
    {
        if (gameList == null || gameList.Count == 0)
        {
            return "";
        }
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < gameList.Count; i++)
        {
            GameFtpItem item = gameList[i];
            sb.Append(item.id * 99);
            sb.Append(item.size * 9);
            sb.Append(item.enable);
        }
        return StringUtils.MD5Encrypt(sb.ToString());
    }

    string GetGameDeleteListHash(List<int> idList)
    {
        if (idList == null || idList.Count == 0)
        {
            return "";
        }
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < idList.Count; i++)
        {
            int item = idList[i];
            sb.Append('@');
            sb.Append(item * 999);
            sb.Append('$');
        }
        sb.Append(idList.Count.ToString());
        return StringUtils.MD5Encrypt(sb.ToString());
    }


    public bool CheckGameIsExist(int gameId)
    {
        // A game counts as present only if it is in the downloaded list and its exe file exists,
        // so a listed game with a missing exe is downloaded again.
        if (PlayerRefUtils.GetDownloadedGames().Contains(gameId))
        {
            //检查文件是否有缺失
            var file = LocalDataUtil.GetGameSettingById(gameId).exe;
            if(File.Exists(file))return true;
        }
        return false;
    }
  

    float CalculateUpdateFileTotalSize(int gameId,List<FileItem> updateFileList)
    {
        long totalSize = 0;
        foreach (var file in updateFileList)
        {
            totalSize += file.size;
        }
        // Converts bytes to megabytes: 3145728 bytes gives 3.00.
        float totalM = (totalSize * 1f / 1024 / 1024);
        Log.Instance.Info($"发现新游戏{gameId},有{updateFileList.Count}个文件需要更新,共{totalM.ToString("f2")}M");
        return totalM;
    }

    private void AddUpdateGameListener()
    {
        NewGameUpdateUtil.onUpdateError += OnUpdateGameError;
        NewGameUpdateUtil.onDownloadProgress += OnUpdateGameDownloadProgress;
        NewGameUpdateUtil.onUpdateProgress += OnUpdateGameProgress;
        NewGameUpdateUtil.onUpdateState += OnUpdateGameState;
    }

    private void RemoveUpdateGameListener()
    {
        NewGameUpdateUtil.onUpdateError -= OnUpdateGameError;
        NewGameUpdateUtil.onDownloadProgress -= OnUpdateGameDownloadProgress;
        NewGameUpdateUtil.onUpdateProgress -= OnUpdateGameProgress;
        NewGameUpdateUtil.onUpdateState -= OnUpdateGameState;
    }

    private void OnUpdateGameProgress(int current, int total)
    {
        // Unzip progress is shown as a percentage, while update progress shows current plus one,
        // so current 0 of total 5 reads 1/5.
        if (CurrentUpdateState == UpdateState.unzip)
        {
            CommonModel.getInstance().SetUpdateText($"unziping game:{current}%");
        }
        else if (CurrentUpdateState == UpdateState.update)
        {
            CommonModel.getInstance().SetUpdateText($"updating:{current + 1}/{total}");
        }
    }
    private void OnUpdateGameError(string error)
    {
        CommonModel.getInstance().SetUpdateText(error);
        // A failed game download also triggers a log upload tagged with the download failure mode.
        HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.download_game_fail);
    }
    private void OnUpdateGameState(UpdateState state)
    {
        // Stored before the switch so later progress events are formatted for this stage.
        CurrentUpdateState = state;
        switch (state)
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
                CommonModel.getInstance().SetUpdateText("download game finish");
                // Completion sends ADD_GAME to the model so the game list picks up the new game.
                RefreshGameList();
                break;
        }
    }
    private void OnUpdateGameDownloadProgress(float progress, ulong downloadBytes)
    {
        CommonModel.getInstance().SetUpdateText(NewGameUpdateUtil.GetDownloadProgressText(progress, downloadBytes));
    }


    void RefreshGameList()
    {
        CommonModel.getInstance().UpdateModel("ADD_GAME");
    }


    /// <summary>
    /// 加定时器
    /// </summary>
    void AddTimer()
    {
        // Random.Range with int arguments excludes the upper bound, so the wait is 20 to 119
        // multiplied by 60, giving 1200 to 7140.
        int waitTime = UnityEngine.Random.Range(20, 120)*60;
        if (TimerId == 0)
        {
            TimerId = TimerUtils.getInstance().setCountdown(waitTime, TimerOverHandler,null,1f,1);
        }
    }

    /// <summary>
    /// 去掉定时器
    /// </summary>
    void RemoveTimer()
    {
        if (TimerId > 0)
        {
            TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }

    /// <summary>
    /// 定时器超时
    /// </summary>
    void TimerOverHandler()
    {
        // Cleared first so the AddTimer reached at the end of this check can arm the next
        // countdown.
        TimerId = 0;
        CheckDownloadNewGame();
    }
}

/// <summary>
/// Shape of games.json; the field defaults apply when the JSON omits those fields.
/// </summary>
class GameFtpConfig
{
    public bool enable;
    public string hash = "";

    public string hashDelete;
    public List<int> deletes = new List<int>();

    public List <GameFtpItem> games = new List <GameFtpItem>();
}

class GameFtpItem
{
    public int id;
    public int index;
    public bool enable;
    public long size;
}

/// <summary>
/// Per-game files.json manifest; only files is read here, and an empty list means the game is
/// skipped.
/// </summary>
class GameFileData
{
    public long totalSize;
    public List<FileItem> files=new List<FileItem>();
    public int id;
}
