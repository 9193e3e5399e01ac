/*
 * Drives a serial-connected charging switch by sending four-byte open and close commands, and
 * treats an identical echoed reply as confirmation. Init opens the configured COM port and starts
 * a background thread that polls for replies into a concurrent queue. Update drains that queue on
 * the main thread and records the confirmed switch state and the last reply. OpenSwitch and
 * CloseSwitch queue hex commands, which the SendData coroutine resends every second until the echo
 * matches, reopening the port after repeated silence. On quit, the switch is closed and the port
 * and thread are shut down.
 */
using cnComm;
using common;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

public class ChargeSerialPort : MonoBehaviour
{
    public static ChargeSerialPort Instance;
    
    Thread readThread = null;
    ISerialConnection serialPort = null;

    /// <summary>
    /// Counts rounds of five unanswered sends and is reset by any confirmed reply.
    /// </summary>
    int FailureTimes = 0;
    bool readEnable = false;

    /// <summary>
    /// Written by Update and cleared by SendData before each send, so a match proves the reply
    /// arrived after that send.
    /// </summary>
    string ReceiveHexStr;

    const string OPEN_PORT_1 = "A00101A2";
    const string CLOSE_PORT_1 = "A00100A1";
    
    ConcurrentQueue<byte[]> packs = new ConcurrentQueue<byte[]>(); // 读取线程入队,Update在主线程出队
    ChargeSwitchState CurrentSwitchState;
    bool LogEnable = true;
    bool Sending = false;
    List<string> WaitingForSendDataList = new List<string>();


    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        Init();
    }

    IEnumerator Test()
    {
        yield return new WaitForSeconds(1.0f);

        CloseSwitch();

        yield return new WaitForSeconds(5.0f);

        OpenSwitch();//  A00101A2   A00100A1
    }

    void Init()
    {
        PortConfig config = CommonModel.getInstance().ReadSerialPortConfig();

        int port = config.ChargePort;

        // A port number below 1 means no charge port is configured. On the first run serialPort
        // stays null, so OpenSwitch and CloseSwitch do nothing.
        if (port < 1)
        {
            return;
        }

        string portName = "COM" + port;

        if (LogEnable)
        {
            Log.Instance.Info("配置充电端口:" + config.ChargePort);
        }


        serialPort = new SerialConnectionChargeSTC_ISP(portName, 9600, cnComm.Parity.None, 8, cnComm.StopBits.One, 4);

        if (!serialPort.isOpen)
        {
            // Open failures are swallowed. The read thread then just sleeps until the connection
            // reports open, and SendData later retries through Close and Init.
            try
            {
                serialPort.open();
            }
            catch { }
        }


        if (readThread == null)
        {
            readThread = new Thread(readThreadUpdate);
            readThread.IsBackground = true;
        }

        // A thread that is still running is not started twice. After Close the field is null, so a
        // fresh thread is created.
        if (!readThread.IsAlive)
        {
            readEnable = true;
            readThread.Start();
        }
    }


    /***********读取线程函数*********/
    void readThreadUpdate()
    {
        while (readEnable)
        {
            if (serialPort.isOpen)
            {
                byte[] reply;
                if (serialPort.tryReadData(out reply))
                {
                    packs.Enqueue(reply);
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
            else
            {
                Thread.Sleep(20);
            }
        }
    }

    void Close()
    {
        // Resetting to none means the next OpenSwitch or CloseSwitch is not skipped as already
        // done.
        CurrentSwitchState = ChargeSwitchState.none;

        // Clearing the flag ends the read loop at its next check, and Abort then stops the thread
        // outright.
        readEnable = false;

        if (readThread != null)
        {
            try
            {
                readThread.Abort();
            }
            catch { }

            readThread = null;
        }

        if (serialPort != null)
        {
            if (serialPort.isOpen)
            {
                try
                {
                    serialPort.close();
                }
                catch { }
            }
        }
    }


    void Update()
    {
        byte[] data;
        while (packs.TryDequeue(out data))
        {
            string HexStr = StringUtils.bytesToHexString(data, "");

            // The device echoes the command it accepted, so a reply equal to OPEN_PORT_1 or
            // CLOSE_PORT_1 confirms that switch state.
            switch (HexStr)
            {
                case OPEN_PORT_1:
                    Log.Instance.Info("充电口开启成功");
                    CurrentSwitchState = ChargeSwitchState.open;
                    break;

                case CLOSE_PORT_1:
                    Log.Instance.Info("充电口关闭成功");
                    CurrentSwitchState = ChargeSwitchState.closed;
                    break;

                default:
                    Log.Instance.Info("充电端口响应数据异常:" + HexStr);
                    break;
            }

            // Stored even for unexpected replies, so SendData sees that the latest reply did not
            // match.
            ReceiveHexStr = HexStr;
        }
    }

    public void OpenSwitch()
    {
        if(CurrentSwitchState == ChargeSwitchState.open)
        {
            return;
        }

        if (serialPort != null)
        {
            if (LogEnable)
            {
                Log.Instance.Info("尝试打开充电开关");
            }

            byte[] msgData = new byte[] { 0xA0, 0x01, 0x01, 0xA2 };
            LoopSendData(msgData);
        }
    }

    public void CloseSwitch()
    {
        if(CurrentSwitchState == ChargeSwitchState.closed)
        {
            return;
        }

        if (serialPort != null)
        {
            if (LogEnable)
            {
                Log.Instance.Info("尝试关闭充电开关");
            }

            byte[] msgData = new byte[] { 0xA0, 0x01, 0x00, 0xA1 };
            LoopSendData(msgData);
        }
    }

    private void LoopSendData(byte[] data)
    {
        string hexDataStr = StringUtils.bytesToHexString(data, "");

        // A repeated request is moved to the end of the queue instead of being duplicated. For
        // example, open, then close, then open leaves close followed by open pending.
        if (WaitingForSendDataList.Contains(hexDataStr))
        {
            WaitingForSendDataList.Remove(hexDataStr);
        }

        WaitingForSendDataList.Add(hexDataStr);

        if (!Sending)
        {
            StartCoroutine(SendData());
        }
    }

    IEnumerator SendData()
    {
        Sending = true;

        yield return new WaitForSeconds(1.0f);

        int trySendTimes = 0;

        while (WaitingForSendDataList.Count > 0)
        {
            // The head stays in the list until its echo arrives, so it is resent every second.
            string hexStr = WaitingForSendDataList[0];
            byte[] data = StringUtils.hexStringToBytes(hexStr);

            ReceiveHexStr = null;
            trySendTimes++;
            if (serialPort == null)
            {
                break;
            }
            else
            {
                serialPort.send(data);
            }

            yield return new WaitForSeconds(1.0f);

            if (ReceiveHexStr == hexStr)
            {
                trySendTimes = 0;
                FailureTimes = 0;

                LogEnable = true;
                WaitingForSendDataList.RemoveAt(0);
            }
            else
            {
                // After five sends without a matching echo (about five seconds), the port is
                // closed and reopened. The same command is then retried after a 2 s pause.
                if (trySendTimes >= 5)
                {
                    trySendTimes = 0;
                    FailureTimes++;

                    if (LogEnable)
                    {
                        // On the tenth failed round, logging is switched off until a send is
                        // confirmed.
                        if (FailureTimes >= 10)
                        {
                            LogEnable = false;
                            Log.Instance.Info("充电端口多次无响应,忽略打印日志");
                        }
                    }

                    if (LogEnable)
                    {
                        Log.Instance.Info("充电端口持续无响应,尝试重新打开端口");
                    }

                    try
                    {
                        Close();
                        Init();
                    }
                    catch { }

                    yield return new WaitForSeconds(2.0f);
                }
            }
        }

        Sending = false;
    }

    private void OnApplicationQuit()
    {
        // Returns at once if the switch is already closed; otherwise it only queues the command
        // and starts the coroutine.
        CloseSwitch();
        // 退出时没有下一帧来运行发送协程,关闭指令直接发出
        if (CurrentSwitchState != ChargeSwitchState.closed && serialPort != null)
        {
            serialPort.send(StringUtils.hexStringToBytes(CLOSE_PORT_1));
        }

        Close();

        if (LogEnable)
        {
            Log.Instance.Info("断开充电端口");
        }
    }
}
