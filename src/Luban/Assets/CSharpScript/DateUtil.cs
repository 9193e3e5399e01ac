using System;

public class DateUtil
{
    /// <summary>
    /// 本地时间转时间戳(秒)
    /// </summary>
    public static long getTimeStampFromLocalTime(DateTime time)
    {
        return new DateTimeOffset(time).ToUnixTimeSeconds();
    }
}
