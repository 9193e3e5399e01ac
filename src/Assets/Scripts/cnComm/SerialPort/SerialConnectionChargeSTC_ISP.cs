using System;
using System.Collections.Generic;
using common;

namespace cnComm
{
    /// <summary>
    /// 充电继电器(STC单片机)串口连接:每个应答为固定长度的整包
    /// </summary>
    public class SerialConnectionChargeSTC_ISP : ISerialConnection
    {
        private readonly System.IO.Ports.SerialPort port;
        private readonly int replyLength;
        private readonly List<byte> buffer = new List<byte>();

        public SerialConnectionChargeSTC_ISP(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, int replyLength)
        {
            port = new System.IO.Ports.SerialPort(portName, baudRate, (System.IO.Ports.Parity)parity, dataBits, (System.IO.Ports.StopBits)stopBits);
            port.ReadTimeout = 100;
            port.WriteTimeout = 1000;
            this.replyLength = replyLength;
        }

        public bool isOpen { get { return port.IsOpen; } }

        public void open()
        {
            port.Open();
        }

        public void close()
        {
            port.Close();
        }

        public void dispose()
        {
            port.Dispose();
        }

        public void send(byte[] buff)
        {
            if (!port.IsOpen)
            {
                return; // 端口未打开:不发送,由调用方计为无应答
            }
            port.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// 读取一个完整应答,不足一包时返回false
        /// </summary>
        public bool tryReadData(out byte[] data)
        {
            lock (buffer)
            {
                data = null;
                try
                {
                    int n = port.BytesToRead;
                    if (n > 0)
                    {
                        byte[] cache = new byte[n];
                        buffer.AddRange(new ArraySegment<byte>(cache, 0, port.Read(cache, 0, n)));
                    }
                }
                catch (Exception) { }
                if (buffer.Count < replyLength)
                {
                    return false;
                }
                data = buffer.GetRange(0, replyLength).ToArray();
                buffer.RemoveRange(0, replyLength);
                return true;
            }
        }
    }
}
