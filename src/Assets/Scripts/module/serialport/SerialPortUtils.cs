using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using common;
using UnityEngine;

namespace module.serialport
{
    /// <summary>
    /// 维码器串口:打开端口(失败时每秒重试),读线程从数据流中切出整帧
    /// (AA len 密文 cs16 AB / AA cmd len data cs16 AB / CC应答11字节),
    /// 以SERIAL_PORT_RECEIVE_DATA通知交给主线程
    /// </summary>
    public class SerialPortUtils
    {
        public const string RECEIVE_DATA = "SERIAL_PORT_RECEIVE_DATA";
        const int ACK_LENGTH = 11;

        private static SerialPortUtils instance;

        private SerialPort port;
        private Thread readThread;
        private readonly List<byte> buffer = new List<byte>();

        public static SerialPortUtils getInstance()
        {
            if (instance == null)
            {
                instance = new SerialPortUtils();
            }
            return instance;
        }

        public string PortName { get; private set; }

        public bool IsOpen { get { var p = port; return p != null && p.IsOpen; } }

        /// <summary>
        /// 打开端口并启动读线程,已打开的端口先关闭
        /// </summary>
        public void Open(string portName, int baudRate = 9600)
        {
            Close();
            PortName = portName;
            port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One) { ReadTimeout = 100, WriteTimeout = 1000 };
            readThread = new Thread(readThreadUpdate) { IsBackground = true, Name = "SerialPortUtils" };
            readThread.Start(port);
        }

        public void Close()
        {
            var p = port;
            port = null;
            if (p != null)
            {
                try { p.Close(); } catch { }
            }
            if (readThread != null && readThread != Thread.CurrentThread)
            {
                readThread.Join(1000);
            }
            readThread = null;
        }

        public void SendData(byte[] data)
        {
            var p = port;
            if (p == null || !p.IsOpen)
            {
                Debug.Log("串口未打开,丢弃数据:" + StringUtils.bytesToHexString(data, " "));
                return;
            }
            try
            {
                p.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                Debug.Log("串口发送失败:" + e.Message);
            }
        }

        private void readThreadUpdate(object state)
        {
            var p = (SerialPort)state;
            byte[] cache = new byte[1024];
            string lastError = null;
            buffer.Clear();
            while (port == p)
            {
                try
                {
                    if (!p.IsOpen)
                    {
                        p.Open();
                        Debug.Log("串口已打开:" + p.PortName);
                    }
                    int n = p.Read(cache, 0, cache.Length);
                    for (int i = 0; i < n; i++)
                    {
                        buffer.Add(cache[i]);
                    }
                    cutFrames();
                }
                catch (TimeoutException) { }
                catch (Exception e)
                {
                    if (port != p) break;
                    if (e.Message != lastError) Debug.Log("串口" + p.PortName + "不可用:" + (lastError = e.Message));
                    try { p.Close(); } catch { }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// 切出缓冲区中的整帧并投递,帧头之前的杂散字节丢弃
        /// </summary>
        private void cutFrames()
        {
            while (buffer.Count > 0)
            {
                int n = buffer[0] == 0xCC ? (buffer.Count >= ACK_LENGTH ? ACK_LENGTH : 0) : buffer[0] == 0xAA ? frameLength() : -1;
                if (n == 0)
                {
                    return;
                }
                if (n < 0)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                byte[] frame = buffer.GetRange(0, n).ToArray();
                buffer.RemoveRange(0, n);
                NotificationManager.getInstance().post(RECEIVE_DATA, frame);
            }
        }

        /// <summary>
        /// AA帧长度:0=数据不足,-1=不是合法帧
        /// </summary>
        private int frameLength()
        {
            if (buffer.Count < 3)
            {
                return 0;
            }
            bool waiting = false;
            //加密帧: AA len 密文(len, 8的倍数) cs16le(len+密文之和) AB
            int n = buffer[1] + 5;
            if (buffer[1] % 8 == 0 && buffer[1] > 0)
            {
                if (buffer.Count < n) waiting = true;
                else if (buffer[n - 1] == 0xAB && checkSum(1, n - 3) == (buffer[n - 3] | buffer[n - 2] << 8)) return n;
            }
            //明文帧: AA cmd len data cs16le(cmd+len+data之和) AB
            n = buffer[2] + 6;
            if (buffer.Count < n) waiting = true;
            else if (buffer[n - 1] == 0xAB && checkSum(1, n - 3) == (buffer[n - 3] | buffer[n - 2] << 8)) return n;
            return waiting ? 0 : -1;
        }

        private int checkSum(int start, int end)
        {
            int sum = 0;
            for (int i = start; i < end; i++)
            {
                sum += buffer[i];
            }
            return sum & 0xFFFF;
        }
    }
}
