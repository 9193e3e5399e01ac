namespace ui.game
{
    /// <summary>
    /// 屏幕尺寸是否已初始化
    /// </summary>
    public class ScreenSizeInit
    {
        public static bool Inited;
    }
}
