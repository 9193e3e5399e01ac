/*
 * Defines error codes 1 to 12 and builds a table from each code to its Chinese display text.
 */
using System.Collections.Generic;

public class ErrorCodeType
{
    public const int ERROR_BUSY = 1;                // 系统繁忙
    public const int ERROR_GOLD = 2;                // 金币不足   
    public const int ERROR_ACT = 3;                 // 错误的操作
    public const int ERROR_REPEAT_LOGIN = 4;        // 重复登陆
    public const int ERROR_ROLE_DATA = 5;           // 玩家数据异常
    public const int ERROR_ROLE_NOT_EXIST = 6;      // 玩家数据不存在
    public const int ERROR_ITEM_USE = 7;            // 道具使用未冷却
    public const int ERROR_SCREAT = 8;              // 登录过期
    public const int ERROR_LOGIN_OTHER = 9;         // 在其他地方登录
    public const int ERROR_ITEM_REPEAT = 10;        // 目前不能使用该道具
    public const int ERROR_DIAMOND = 11;            // 钻石不足
    public const int ERROR_MACHINE = 12;            // 机器还未开启
 
    /// <summary>
    /// Builds a new dictionary on each call, so callers should keep the result; Dictionary.Add
    /// throws on a repeated key, so every constant must stay distinct.
    /// </summary>
    public static Dictionary<int, string> init()
    {
        Dictionary<int, string> info = new Dictionary<int, string>();
        info.Add(ERROR_BUSY, "系统繁忙，请稍后再试。");
        info.Add(ERROR_GOLD, "金币不足");
        info.Add(ERROR_ACT, "错误的操作");
        info.Add(ERROR_REPEAT_LOGIN, "重复登陆");
        info.Add(ERROR_ROLE_DATA, "玩家数据异常");
        info.Add(ERROR_ROLE_NOT_EXIST, "玩家数据不存在");
        info.Add(ERROR_ITEM_USE, "道具使用未冷却");
        info.Add(ERROR_SCREAT, "登陆过期");
        info.Add(ERROR_LOGIN_OTHER, "在其他地方登陆");
        info.Add(ERROR_ITEM_REPEAT, "目前不能使用该道具");
        info.Add(ERROR_DIAMOND, "钻石不足");
        info.Add(ERROR_MACHINE, "机器还未开启");
        return info;
    }
}
