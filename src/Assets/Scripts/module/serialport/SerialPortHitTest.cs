using UnityEngine;

namespace module.serialport
{
    /// <summary>
    /// 串口设备心跳:每收到一帧数据记一次时间
    /// </summary>
    public class SerialPortHitTest
    {
        public static readonly SerialPortHitTest Instance = new SerialPortHitTest();

        /// <summary>最近一次收到数据的时间</summary>
        public float HeartbeatTime { get; private set; }

        public void Heartbeat()
        {
            HeartbeatTime = Time.realtimeSinceStartup;
        }
    }
}
