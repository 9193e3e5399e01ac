using UnityEngine;

namespace common
{
    /// <summary>
    /// 程序启动入口,场景切换时保留,驱动定时器并启动各公共模块
    /// </summary>
    public class CommonController : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            onLaunch();
        }

        private void onLaunch()
        {
        }

        private void Update()
        {
            NotificationManager.getInstance().update();
        }

        private void FixedUpdate()
        {
            TimerUtils.getInstance().fixedUpdate();
        }
    }
}
