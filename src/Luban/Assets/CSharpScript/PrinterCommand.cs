/// <summary>
/// A single shared instance is made on the first getInstance call. Cached command arrays are
/// returned as they are, so callers must not modify them.
/// </summary>
public class PrinterCommand
{
    private static PrinterCommand instance;

    private byte[] enter;

    private byte[] cutAll;

    private byte[] cutHalf;

    private byte[] init;

    public static PrinterCommand getInstance()
    {
        if (instance == null)
        {
            instance = new PrinterCommand();
        }
        return instance;
    }

    public byte[] getCommandPrintAndWrap(int n = 1)
    {
        // n is written as two hex digits, so it must be 0..255; n = 3 appends the byte 03.
        return StringUtils.hexStringToBytes("1b64" + n.ToString("X2"));
    }



    /// <summary>
    /// 输入一个回车并打印当前行
    /// </summary>
    public byte[] commandEnter {
        get {
            if (enter == null)
            {
                enter = StringUtils.hexStringToBytes("0D");
            }
            return enter;
        }
    }

    /// <summary>
    /// 一次性切纸
    /// </summary>
    public byte[] commandCutAll
    {
        get
        {
            if (cutAll == null)
            {
                cutAll = StringUtils.hexStringToBytes("1B69");
            }
            return cutAll;
        }
    }

    /// <summary>
    /// 终端软件需要支持该指令  如果用WZCPSData.txt之类的用来打印16进制命令的发送软件支持5个ASCII打印命令是能否成功打印出指令
    /// 部分打印机不支持，比如佳博的打印机
    /// </summary>
    public byte[] commandCutHalf
    {
        get
        {
            if (cutHalf == null)
            {
                cutHalf = StringUtils.hexStringToBytes("1B6D");
            }
            return cutHalf;
        }
    }

    /// <summary>
    /// 切刀模式
    /// 打印完当前打印缓冲区中的数据并切纸
    /// 
    /// 看上去好像是不支持的，需要在打印线程执行打印前检查这一切刀是否支持
    /// </summary>
    /// <param name="n">
    /// n = 0 48 走纸至切刀位置切纸（全切）
    /// n = 1 49 走纸至切刀位置切纸（半切）
    /// n =66 66 走纸距【切刀+ 打印头的距离之和】的位置切纸
    /// </param>
    /// <returns></returns>
    public byte[] getCommnadCutMode(byte n)
    {
        // Only n == 66 gets a trailing 00 byte. 66 is 0x42, giving 1d 56 42 00.
        return StringUtils.hexStringToBytes("1d56" + n.ToString("X2") + (n == 66 ? "00" : ""));
    }

    /// <summary>
    /// 初始化打印机
    /// 清除打印缓冲区 清零水平定位位置 恢复默认行高
    /// 选择字符集和退出下划线模式
    /// </summary>
    public byte[] commandInit
    {
        get
        {
            if (init == null)
            {
                init = StringUtils.hexStringToBytes("1B40");
            }
            return init;
        }
    }
    
    /// <summary>
    /// 浊紫8450 查询指定状态
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public byte[] getCommnadPrinterStatus(int n)
    {
        return StringUtils.hexStringToBytes("1004" + n.ToString("X2"));
    }

    /// <summary>
    /// 浊紫8451
    /// 为打印机指定换行量，这个换行量可以区分字符的大小
    /// 如果debug发现空白太多，就使l变小
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public byte[] getCommnadPrinterLeading(int n)
    {
        return StringUtils.hexStringToBytes("1B33" + n.ToString("X2"));
    }

    /// <summary>
    /// 浊紫8415  
    /// 指令用来设置字体的宽高
    /// </summary>
    /// <param name="n">取值范围1～8 </param>
    /// <returns></returns>
    public byte[] getCommnadSize(int n)
    {
        // The width multiplier goes in the high nibble and the height in the low one: n = 3 gives
        // 32 + 2 = 34, byte 0x22. n of 1 or less gives 0.
        int width = n > 1 ? 16 * (n - 1) : 0;
        int height = n > 1 ? (n - 1) : 0;
        int size = width + height;
        return StringUtils.hexStringToBytes("1d21" + size.ToString("X2"));
    }

    /// <summary>
    /// 设置字体宽度
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public byte[] getCommandWidth(int n)
    {
        // Sends the same command as getCommnadSize with height 0, so it also resets the height.
        // getCommandHeight likewise resets the width.
        int size = n > 1 ? 16 * (n - 1) : 0;
        return StringUtils.hexStringToBytes("1d21" + size.ToString("X2"));
    }

    /// <summary>
    /// 设置字体高度
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public byte[] getCommandHeight(int n)
    {
        int size = n > 1 ? (n - 1) : 0;
        return StringUtils.hexStringToBytes("1d21" + size.ToString("X2"));
    }
}
