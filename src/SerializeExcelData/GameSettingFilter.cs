using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// 游戏设置(lo.GameSetting)的各类游戏列表
/// </summary>
public class GameSettingFilter : LocalDataFilter<lo.GameSetting> {
    private List<lo.GameSetting> validGameList;
    private List<lo.GameSetting> recomentGameList;
    private List<lo.GameSetting> idleVideoGameList;

    /// <summary>
    /// 可显示的游戏,按 sort 排序:去掉失效(待删除)、隐藏、下架和没有安装(exe不在)的游戏
    /// </summary>
    public List<lo.GameSetting> ValidGameList {
        get {
            if (validGameList == null) {
                RefreshValidGames();
            }
            return validGameList;
        }
    }

    /// <summary>
    /// 推荐游戏(推荐TAB)
    /// </summary>
    public List<lo.GameSetting> RecomentGameList {
        get {
            if (recomentGameList == null) {
                RefreshValidGames();
            }
            return recomentGameList;
        }
    }

    /// <summary>
    /// 有待机视频的游戏
    /// </summary>
    public List<lo.GameSetting> IdleVideoGameList {
        get {
            if (idleVideoGameList == null) {
                RefreshValidGames();
            }
            return idleVideoGameList;
        }
    }

    /// <summary>
    /// 已下架(status == delete)、需要删除本地文件的游戏
    /// </summary>
    public List<lo.GameSetting> DeleteGameList {
        get {
            return GetAll().FindAll(x => x.status == GameStatus.delete);
        }
    }

    /// <summary>
    /// 某个类型TAB下的游戏
    /// </summary>
    public List<lo.GameSetting> GetGameListByType(GameType type) {
        int value = (int)type;
        return ValidGameList.FindAll(x => x.type == value);
    }

    /// <summary>
    /// 失效、隐藏或下载状态变化后重新计算可显示的游戏
    /// </summary>
    public void RefreshValidGames() {
        HashSet<int> invalidIds = new HashSet<int>(PlayerRefUtils.GetInvalidGames());
        HashSet<int> hideIds = new HashSet<int>(PlayerRefUtils.GetHideGames());
        validGameList = GetAll()
            .Where(x => !invalidIds.Contains(x.id) && !hideIds.Contains(x.id))
            .Where(x => x.status != GameStatus.delete)
            .Where(x => File.Exists(x.exe)) // 已安装:新游戏下载或U盘安装后才有exe,删除的游戏没有了
            .OrderBy(x => x.sort)
            .ThenBy(x => x.id)
            .ToList();
        recomentGameList = validGameList.FindAll(x => x.recomment);
        idleVideoGameList = validGameList.FindAll(x => x.idleVideo);
    }
}
