using System.Collections.Generic;

/// <summary>
/// 二维码地址返回数据
/// </summary>
internal class QRcodeUrlRespondData
{
    public string ticket;
    public int expire_seconds;
    public string url;
}

/// <summary>
/// 推送返回数据
/// </summary>
internal class PushRespondData
{
    public string state;
    /// <summary>
    /// Kept apart from user.saveTime; both are carried in this response.
    /// </summary>
    public int saveTime;
    public UserInfo user;
}

/// <summary>
/// 购买时间返回数据
/// </summary>
public class BuyTimeRespondData
{
    public int errorCode;
    public string machineId;
    public string openId;
    public int gameTime;
}

/// <summary>
/// 消耗时间返回数据
/// </summary>
public class CostTimeRespondData
{
    public int errorCode;
    public int remainsTime;
}

/// <summary>
/// 用户信息
/// </summary>
public class UserInfo
{
    public string headimgurl;
    public string nickname;
    public string openid;
    public int saveTime;
}

/// <summary>
/// 成年验证返回数据
/// </summary>
public class AdultVerifyRespondData
{
    public int state;
    public string isOpen;
}

/// <summary>
/// 基础返回数据
/// </summary>
public class BaseRespondData
{
    public int status;
    public string msg;
    public string ok;
}

/// <summary>
/// 获取用户游戏存档返回数据
/// </summary>
public class GetUserSaveGamesRespond : BaseRespondData
{
    /// <summary>
    /// Comes with the status, msg and ok fields of BaseRespondData around the save list.
    /// </summary>
    public List<UserSaveGameData> data;
}

/// <summary>
/// 用户游戏存档数据
/// </summary>
public class UserSaveGameData
{
    public string openId;
    public string gameId;
    public string saveName;
}
