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
            LocalDataUtil.Init();
            LayerManager.getInstance().init(Screen.width, Screen.height);
            ProtoMeditor.init(new VoTransfer());
            ErrorCodeUtil.init();
            IHitTestInput hitTestInput = new TcpCameraHitTestInput();
            hitTestInput.OnHitTestInput = gameObject.AddComponent<RayHitTest>().TcpHitTestInput;
            hitTestInput.Open();
            ModuleInitor.init();
            module.serialport.SerialPortModuleController.getInstance();
            module.serialport.SerialPortUtils.getInstance().Open("COM" + CommonModel.getInstance().ReadSerialPortConfig().Port);
        }

        private void Update()
        {
            NotificationManager.getInstance().update();
            TcpHitTestConnection.getInstance().update();
        }

        private void FixedUpdate()
        {
            TimerUtils.getInstance().fixedUpdate();
        }
    }
}
