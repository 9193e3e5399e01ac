/*
 * Reads and writes player settings and small records in Unity PlayerPrefs under key names from
 * PlayerRefType, each accessor translating between a stored int, float or string and a typed
 * value. Several booleans avoid stored 0 so that a missing key, which GetInt reads as 0, means a
 * chosen default: vibration, gift-fish looping and update checks default to on, music mute to off.
 * Some getters write their default on first read. Game-ID lists are kept as comma-joined strings
 * and changed by rewriting the whole list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class PlayerRefUtils
{
    /// <summary>
    /// Upper bound applied by the volume setters; lower values, including negatives, are stored as
    /// given.
    /// </summary>
    public static float MAX_VOLUMN = 1f;

    #region 静音
    public static bool getMusicMute()
    {
        // A missing key reads as 0 and saveMusicMute writes 2 for unmuted, so only a stored 1
        // means muted.
        int muted = PlayerPrefs.GetInt(PlayerRefType.MUSIC_MUTE);
        if (muted == 1)
        {
            return true;
        }
        return false;
    }

    public static void saveMusicMute(bool value)
    {
        int saveValue = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.MUSIC_MUTE, saveValue);
    }
    #endregion

    #region 音量
    /// <summary>
    /// The first read stores 1 so the key exists afterwards. The setter caps at MAX_VOLUMN, e.g.
    /// 1.5 is saved as 1.
    /// </summary>
    public static float musicVolumn
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.MUSIC))
            {
                PlayerPrefs.SetFloat(PlayerRefType.MUSIC, 1f);
                return 1f;
            }
            return PlayerPrefs.GetFloat(PlayerRefType.MUSIC);
        }

        set
        {
            PlayerPrefs.SetFloat(PlayerRefType.MUSIC, Mathf.Min(value, MAX_VOLUMN));
        }
    }

    /// <summary>
    /// Same default and cap rules as musicVolumn, under the SOUND key.
    /// </summary>
    public static float soundVolumn
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.SOUND))
            {
                PlayerPrefs.SetFloat(PlayerRefType.SOUND, 1f);
                return 1f;
            }
            return PlayerPrefs.GetFloat(PlayerRefType.SOUND);
        }

        set
        {
            PlayerPrefs.SetFloat(PlayerRefType.SOUND, Mathf.Min(value, MAX_VOLUMN));
        }
    }
    #endregion

    #region 振动
    public static bool vibrator
    {
        get
        {
            // Stored 2 means on and 1 means off. Any other value, including 0 for a missing key,
            // reads as on.
            int value = PlayerPrefs.GetInt(PlayerRefType.VIBRATOR);
            if (value == 1)
            {
                return false;
            }
            return true;
        }
        set
        {
            int saveValue = value ? 2 : 1;
            PlayerPrefs.SetInt(PlayerRefType.VIBRATOR, saveValue);
        }
    }
    #endregion

    #region 账号
    public static string GetGameAcount()
    {
        return PlayerPrefs.GetString(PlayerRefType.ACOUNT);
    }

    public static void SetGameAcount(string value)
    {
        PlayerPrefs.SetString(PlayerRefType.ACOUNT, value);
    }
    #endregion

    #region 模式
    public static int GetGameMode()
    {
        return PlayerPrefs.GetInt(PlayerRefType.GAME_MODE);
    }

    public static void SetGameMode(int value)
    {
        PlayerPrefs.SetInt(PlayerRefType.GAME_MODE, value);
    }
    #endregion

    #region 自动循环小金鱼
    public static bool GetAutoLoopGiftFish()
    {
        // Values 0 (missing) and 1 both mean on; the setter writes 2 for off.
        int value = PlayerPrefs.GetInt(PlayerRefType.AUTO_LOOP_GIFT_FISH);
        if (value <= 1)
        {
            return true;
        }
        return false;
    }

    public static void SetAutoLoopGiftFish(bool value)
    {
        int save = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.AUTO_LOOP_GIFT_FISH, save);
    }
    #endregion

    #region REG KEY值
    public static string GetLicenseKey()
    {
        return PlayerPrefs.GetString(PlayerRefType.LICENSE_KEY);
    }

    public static void SetLicenseKey(string value)
    {
        PlayerPrefs.SetString(PlayerRefType.LICENSE_KEY, value);
    }


    /// <summary>
    /// A missing key reads as 0.
    /// </summary>
    public static int LicenseID
    {
        get { return PlayerPrefs.GetInt(PlayerRefType.LICENSE_ACTIVE); }
        set { PlayerPrefs.SetInt(PlayerRefType.LICENSE_ACTIVE, value); }
    }
    #endregion

    #region 自动下载备用链接 DEPRECATED
    public static List<string> GetBackupURLs()
    {
        // Splitting an empty stored string yields a list with one empty entry, not an empty list.
        string value = PlayerPrefs.GetString(PlayerRefType.BACK_UP_URL);
        return new List<string>(value.Split(',')); ;
    }

    public static void SetBackupURLs(List<string> value)
    {
        PlayerPrefs.SetString(PlayerRefType.BACK_UP_URL, StringUtils.join(value, ","));
    }
    #endregion

    #region 自动更新
    public static bool GetAutoCheckUpdate()
    {
        // Same encoding as GetAutoLoopGiftFish: 0 or 1 is on, 2 is off.
        int value = PlayerPrefs.GetInt(PlayerRefType.AUTO_CHECK_UPDATE);
        if (value <= 1)
        {
            return true;
        }
        return false;
    }

    public static void SetAutoCheckUpdate(bool value)
    {
        int save = value ? 1 : 2;
        PlayerPrefs.SetInt(PlayerRefType.AUTO_CHECK_UPDATE, save);
    }
    #endregion

    #region 多语言
    /// <summary>
    /// Defaults to 0, which is written to PlayerPrefs on the first read.
    /// </summary>
    public static int Lang {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.LANG))
            {
                PlayerPrefs.SetInt(PlayerRefType.LANG, 0);
                return 0;
            }
            return PlayerPrefs.GetInt(PlayerRefType.LANG);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.LANG, value);
        }
    }
    #endregion

    #region 关机时间
    /// <summary>
    /// Parses the "hour:minute" text written by SetShutdownTime. It returns false for an empty
    /// value, a part count other than two, or a non-integer part. Example: "22:30" gives true, 22
    /// and 30, while "22" gives false with both outs 0. No range check is made, so "25:99" returns
    /// true.
    /// </summary>
    public static bool GetShutdownTime(out int hour, out int minute)
    {
        hour = 0;
        minute = 0;
        var str = PlayerPrefs.GetString(PlayerRefType.SHUTDOWN_TIME);
        if (string.IsNullOrEmpty(str))//"0:0" 请求错误返回此默认值
        {
            return false;
        }
        string[] ts = str.Split(':');
        if (ts.Length != 2)
        {
            return false;
        }

        if (!int.TryParse(ts[0], out hour))
        {
            return false;
        }

        if (!int.TryParse(ts[1], out minute))
        {
            return false;
        }
        return true;
    }

    public static void SetShutdownTime(int hour, int minute)
    {
        // Written without padding, e.g. 8 and 5 become "8:5", which int.TryParse reads back
        // unchanged.
        PlayerPrefs.SetString(PlayerRefType.SHUTDOWN_TIME, string.Format("{0}:{1}", hour, minute));
    }
    #endregion


    #region 失效列表

    public static List<int> GetInvalidGames()
    {
        return StringUtils.SplitIntStr(PlayerPrefs.GetString(PlayerRefType.INVALID_IDS), ',');
    }

    /// <summary>
    /// Joins each value's text with commas; an empty sequence stores an empty string.
    /// </summary>
    public static void SetInvalidGames<T>(IEnumerable<T> values)
    {
        var valueString = string.Join(",", values);
        PlayerPrefs.SetString(PlayerRefType.INVALID_IDS, valueString);
    }

    #endregion

    #region 隐藏列表

    public static List<int> GetHideGames()
    {
        return StringUtils.SplitIntStr(PlayerPrefs.GetString(PlayerRefType.HIDE_IDS), ',');
    }

    public static void SetHideGames<T>(IEnumerable<T> values)
    {
        var valueString = string.Join(",", values);
        PlayerPrefs.SetString(PlayerRefType.HIDE_IDS, valueString);
    }

    #endregion

    #region 上报版本

    public static string ReportVersion
    {
        get
        {
            return PlayerPrefs.GetString(PlayerRefType.REPORT_VERSION);
        }
        set
        {
            PlayerPrefs.SetString(PlayerRefType.REPORT_VERSION, value);
        }
    }
    #endregion

    #region 设备唯一标识符

    public static string DeviceId
    {
        get
        {
            return PlayerPrefs.GetString(PlayerRefType.DEVICE_ID);
        }
        set
        {
            PlayerPrefs.SetString(PlayerRefType.DEVICE_ID, value);
        }
    }
    #endregion


    #region 正下载游戏

    /// <summary>
    /// Defaults to 0, which is stored on the first read.
    /// </summary>
    public static int DownloadingGameId
    {
        get
        {
            if (!PlayerPrefs.HasKey(PlayerRefType.DOWNLOADING_GAME_ID))
            {
                PlayerPrefs.SetInt(PlayerRefType.DOWNLOADING_GAME_ID, 0);
                return 0;
            }
            return PlayerPrefs.GetInt(PlayerRefType.DOWNLOADING_GAME_ID);
        }
        set
        {
            PlayerPrefs.SetInt(PlayerRefType.DOWNLOADING_GAME_ID, value);
        }
    }
    #endregion

    #region 已下载游戏列表
    /// <summary>
    /// Each comma-separated piece is trimmed and parsed, and pieces that fail to parse or are not
    /// positive are dropped. For example, " 3, x,0,5" gives [3, 5].
    /// </summary>
    public static List<int> GetDownloadedGames()
    {
        var downloadedString = PlayerPrefs.GetString(PlayerRefType.DOWNLOADED_GAMES);
        List<int> downloadedIds = new List<int>();
        if (!string.IsNullOrEmpty(downloadedString))
        {
            var downloadedStringArray = downloadedString.Split(',');
            foreach (var idStr in downloadedStringArray)
            {
                int id = 0;
                int.TryParse(idStr.Trim(), out id);
                if (id > 0)
                {
                    downloadedIds.Add(id);
                }
            }
        }
        return downloadedIds;
    }

    public static void SetDownloadedGames<T>(IEnumerable<T> values)
    {
        var valueString = string.Join(",", values);
        PlayerPrefs.SetString(PlayerRefType.DOWNLOADED_GAMES, valueString);
    }

    /// <summary>
    /// Rereads the stored list, appends only when the id is absent and rewrites the whole string,
    /// so an id is kept once.
    /// </summary>
    public static void AddDownloadedGame(int gameId)
    {
        var downloadedGames = GetDownloadedGames();
        if (!downloadedGames.Contains(gameId))
        {

            downloadedGames.Add(gameId);
            SetDownloadedGames(downloadedGames);
        }
    }

    /// <summary>
    /// Writes back only when the id was present; List.Remove drops its first occurrence.
    /// </summary>
    public static void RemoveDownloadedGame(int gameId)
    {
        var downloadedGames = GetDownloadedGames();
        if (downloadedGames.Contains(gameId))
        {
            downloadedGames.Remove(gameId);
            SetDownloadedGames(downloadedGames);
        }
    }
    #endregion

    #region 游戏列表是否改变
    public static bool GameListDirty
    {
        get
        {
            // A missing key counts as dirty, so this reads true until something stores false. Once
            // the key exists, only a stored 1 is true.
            return !PlayerPrefs.HasKey(PlayerRefType.GAME_LIST_DIRTY) || PlayerPrefs.GetInt(PlayerRefType.GAME_LIST_DIRTY) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(PlayerRefType.GAME_LIST_DIRTY, value ? 1 : 0);
        }
    }
    #endregion
}
