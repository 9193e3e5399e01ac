using common;

namespace model.serialport
{
    /// <summary>
    /// 串口按键数据:按下/抬起时发出SERIAL_PORT_KEY_*消息
    /// </summary>
    public class SerialPortModel : ModelBase
    {
        private static SerialPortModel instance;

        /// <summary>最近一次按下或抬起的按键号(0-15)</summary>
        public int KeyNum { get; private set; }

        public static SerialPortModel getInstance()
        {
            if (instance == null)
            {
                instance = new SerialPortModel();
            }
            return instance;
        }

        public void KeyDown(int keyNum)
        {
            KeyNum = keyNum;
            UpdateModel(ModelMessageType.SERIAL_PORT_KEY_DOWN);
        }

        public void KeyUp(int keyNum)
        {
            KeyNum = keyNum;
            UpdateModel(ModelMessageType.SERIAL_PORT_KEY_UP);
        }
    }
}
