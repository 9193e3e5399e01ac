namespace module.serialport
{
    /// <summary>
    /// 串口按键回调:按住按键时由SerialPortModuleController调用
    /// </summary>
    public class SerialPortKeyHandler
    {
        private static SerialPortKeyHandler instance;

        public OnSerialPortKeyDownHandler onSerialPortKeyDownHandler;

        public static SerialPortKeyHandler getInstance()
        {
            if (instance == null)
            {
                instance = new SerialPortKeyHandler();
            }
            return instance;
        }
    }

    /// <summary>
    /// 串口按键命令
    /// </summary>
    public class SerialPortCommand
    {
        /// <summary>按键号</summary>
        public int keycode;
    }
}
