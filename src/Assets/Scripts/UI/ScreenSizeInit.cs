using UnityEngine;

namespace ui.game
{
    /// <summary>
    /// 启动时把窗口设为全屏的屏幕分辨率,之后大厅才保持窗口置顶
    /// </summary>
    public class ScreenSizeInit : MonoBehaviour
    {
        public static bool Inited;

        private void Start()
        {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            Inited = true;
        }
    }
}
