/*
 * Receives framed bytes from a serial-port device through the SerialPortUtils.RECEIVE_DATA
 * notification, strips the frame, optionally DES-decrypts it, checks an additive 16-bit checksum
 * and dispatches on the command byte. Commands update CommonModel state, start HTTP requests, run
 * shutdown.exe, and answer through SendData, which builds the reverse framing. Some answers are
 * deferred: a 5-second countdown polls CheckUpdate or CommonModel every 0.2 s until a result
 * appears or time runs out. A separate key path turns key numbers into KeyDown/KeyUp calls on
 * SerialPortModel and releases keys that are not refreshed within 0.1 s. The receive handler is
 * only registered once init runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;

using common;
using lo;
using module.login;

namespace module.serialport
{
    public class SerialPortModuleController : ModuleBase
    {
        private static SerialPortModuleController instance = null;

        /// <summary>
        /// keyStates marks which of the 16 keys are held, and keyTimes holds the Time.time of each
        /// key's latest report, which checkKeyUpInterval compares against to release it.
        /// </summary>
        private bool[] keyStates;
        private float[] keyTimes;
        private SerialPortKeyHandler serialPortKeyHandler;

        /// <summary>
        /// Id of the key-release polling timer; 0 means no timer is running, and
        /// addTimer/removeTimer keep that rule.
        /// </summary>
        int keyTimerId = 0;
        const string appId = "YOUR_ID";
        const string secret = "YOUR_KEY";
        /// <summary>
        /// Set once the device answers with a frame starting with 0xCC; after that, a failed
        /// decryption no longer resends the appId frame.
        /// </summary>
        bool appIdWrited = false;
        bool online = false;
        byte[] appIdBytes = System.Text.Encoding.ASCII.GetBytes(appId);
        /// <summary>
        /// The same ASCII secret is passed as both DES key and IV in the decrypt call and in the
        /// encrypt call.
        /// </summary>
        byte[] decryptKeys = System.Text.Encoding.ASCII.GetBytes(secret);
        /// <summary>
        /// 11-byte frame; the constructor overwrites bytes from offset 3 with appIdBytes, so the
        /// appId must fit in the last 8 bytes.
        /// </summary>
        byte[] appIdWirteBytes = StringUtils.hexStringToBytes("CC 01 07 00 00 00 00 00 00 00 00"); //序列号时uint8 = 0x01

        /// <summary>
        /// True selects the encrypted framing on both receive and send; false uses a bare datagram
        /// between a start and an end byte.
        /// </summary>
        bool encrypt = true;
        /// <summary>
        /// Sent back as a 4-byte integer when the device asks for the board ID.
        /// </summary>
        readonly int boxId = 0x27ab; //10219

        //button
        float buttonPressTime;
        int timerButtonPressId = 0;
        /// <summary>
        /// Seconds the button must stay down before UpdateRemainsTime restarts the machine.
        /// </summary>
        readonly int longPressShutdownDuration = 8; //长按几秒关机
        /// <summary>
        /// Masks from the highest bit to the lowest, so index i tests bit 7 - i.
        /// </summary>
        byte[] bits = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

        /// <summary>
        /// Passes 10000 to the base rather than a ModuleType value. It sets up 16 released key
        /// slots (two rows of eight) and fills the appId into the write frame.
        /// </summary>
        public SerialPortModuleController() : base(10000)
        {
            int num = 16;
            keyTimes = new float[num];
            keyStates = new bool[num];
            for (int i = 0; i < num; i++)
            {
                keyTimes[i] = 0;
                keyStates[i] = false;
            }
            serialPortKeyHandler = SerialPortKeyHandler.getInstance();
            appIdBytes.CopyTo(appIdWirteBytes, 3);
        }

        public static SerialPortModuleController getInstance()
        {
            if (instance == null)
            {
                instance = new SerialPortModuleController();
            }
            return instance;
        }

        protected override void init()
        {
            // Without this registration, no incoming frame reaches serialPortReceiveDataHandler.
            NotificationManager.getInstance().registNotification(SerialPortUtils.RECEIVE_DATA, serialPortReceiveDataHandler);
        }

        public bool SerialportEnable { get; private set; }

        private void serialPortReceiveDataHandler(Notification notification)
        {
            ReceiveWeimaqiData((byte[])notification.data);
            // The heartbeat runs after processing, even when the frame was rejected for failed
            // decryption or a bad checksum.
            SerialPortHitTest.Instance.Heartbeat();
        }

        /// <summary>
        /// 处理微码器数据
        /// </summary>
        /// <param name="bytes"></param>
        private void ReceiveWeimaqiData(byte[] bytes)
        {
            // A leading 0xCC is the device's reply to the appId write frame, so it is logged and
            // not parsed as a command.
            if (bytes[0] == 0xCC)
            {
                Log.Instance.Info("appId写入成功:" + StringUtils.bytesToHexString(bytes, " "));
                appIdWrited = true;
                return;
            }
            if (encrypt)
            {
                // Encrypted frames are start byte, length byte, ciphertext, two checksum bytes and
                // an end byte, so the ciphertext is the Length - 5 bytes from offset 2. For
                // example, a 13-byte frame yields 8 cipher bytes.
                byte[] outBytes = new byte[bytes.Length - 5];
                Array.Copy(bytes, 2, outBytes, 0, outBytes.Length);
                var data = StringUtils.DESDecrypt(outBytes, decryptKeys, decryptKeys);

                // A null result means decryption failed; until the device confirms the appId, each
                // failure sends the appId write frame again.
                if (data != null)
                {
                    handleWeimaqiCMD(data);
                }
                else if(!appIdWrited)
                {
                    Log.Instance.Info("数据解密失败,尝试写入appId:" + StringUtils.bytesToHexString(appIdWirteBytes, " "));
                    SerialPortUtils.getInstance().SendData(appIdWirteBytes);
                }
            }
            else
            {
                // Plain frames are start byte, datagram, end byte, so the datagram is everything
                // between the first and the last byte.
                byte[] outBytes = new byte[bytes.Length - 2];
                Array.Copy(bytes, 1, outBytes, 0, outBytes.Length);
                handleWeimaqiCMD(outBytes);
            }
        }

        /// <summary>
        /// 处理微码器指令
        /// </summary>
        /// <param name="bytes"></param>
        private void handleWeimaqiCMD(byte[] bytes)
        {
            //校验和
            int n = bytes.Length - 2;
            // The datagram is command, length, payload, then a 16-bit checksum equal to the plain
            // sum of all earlier bytes, read in BitConverter order. For example, 00 01 00 sums to
            // 1, so the last two bytes must be 01 00 on a little-endian machine.
            int checkSum = 0;
            for (var i = 0; i < n; i++)
            {
                checkSum = checkSum + bytes[i];
            }
            if (BitConverter.ToUInt16(bytes, n) != checkSum)
            {
                Log.Instance.Info("校验和失败:" + StringUtils.bytesToHexString(bytes, " "));
                return;
            }
            // Payload length byte, used below to bound the ASCII reads of the QR URL and the
            // update mode.
            var len = bytes[1];

            switch (bytes[0])
            {
                // Online status query: payload byte 0x00 means online. A change is only logged
                // when it differs from CommonModel, and the reply echoes 24 bytes of the request.
                case SerialPortConstants.CMD0x00:
                    //读取联网状态
                    online = bytes[2] == 0x00;
                    if (online != CommonModel.getInstance().Online)
                    {
                        if (online)
                        {
                            Log.Instance.Info("维码器已联网");
                        }
                        else
                        {
                            Log.Instance.Info("维码器未联网");
                        }
                    }
                    RespondCMD0x00(bytes);
                    // Assigned after the comparison above, which needs CommonModel to still hold
                    // the previous value.
                    CommonModel.getInstance().Online = online;
                    break;
                // Payment report: the first two payload bytes are an unsigned amount in
                // BitConverter order.
                case SerialPortConstants.CMD0x05:
                    //支付事件上报
                    //个数和分钟
                    var amount = BitConverter.ToUInt16(bytes, 2);

                    var user = CommonModel.getInstance().User;
                    bool valid = CommonModel.getInstance().IsDeviceValid;
                    Log.Instance.Info(string.Format("支付确认,币数={0}个,时间={0}分钟", amount));
                    // The amount passes unchanged for a valid device with a logged-in user. With
                    // no user, it is kept only if UserLogoutDuration is strictly between 0 and
                    // 600; otherwise it becomes 0 and a log upload starts. An invalid device
                    // always gets 0. For example, amount 3 with no user and duration 120 stays 3,
                    // while duration 0 or 700 gives 0.
                    if (valid)
                    {
                        if (user == null)
                        {
                            var logoutTime = CommonModel.getInstance().UserLogoutDuration;
                            if (logoutTime > 0 && logoutTime < 600f)
                            {
                                Log.Instance.Info("用户已退出登录,超时支付继续发货,时间将充到此设备最近一次登录的微信用户上");
                            }
                            else
                            {
                                Log.Instance.Info("用户未登录,拒绝发货,用户等待退款");
                                amount = 0;
                                HttpRequest.Instance.RequestUploadLogFile(LogUploadMode.pay);
                            }

                        }
                    }
                    else
                    {
                        amount = 0;
                        Log.Instance.Info("维码器编号非法,拒绝发货.");
                    }
                    // PayValue keeps the accepted amount until the device sends CMD0x85; the
                    // acknowledgement below carries the same value, with 0 for a refused payment.
                    CommonModel.getInstance().PayValue = amount;

                    // GetBytes on a ushort yields exactly 2 bytes.
                    SendData(SerialPortConstants.CMD0x85, BitConverter.GetBytes(amount));

                    break;
                case SerialPortConstants.CMD0x85:
                    //代发币

                    int amountValue = CommonModel.getInstance().PayValue;
                    // PayValue is cleared before the request, so a repeated 0x85 finds 0 and is
                    // ignored. Each unit buys 60 seconds; for example, PayValue 3 requests 180.
                    if (amountValue > 0)
                    {
                        Log.Instance.Info("支付完成,发货.");
                        CommonModel.getInstance().PayValue = 0;
                        HttpRequest.Instance.RequestBuyTime(amountValue * 60);
                    }else
                    {
                        Log.Instance.Info("疑似收到重复发货指令，忽略不再发货");
                    }

                    break;
                // Remote parameter command: bytes[2] selects the action, and most answers go out
                // as CMD0x84 payloads made of zero-padded ASCII fields.
                case SerialPortConstants.CMD0x04:
                    if (bytes[2] == 0x01)
                    {
                        //读取主板ID
                        Log.Instance.Info("盒子请求主板ID:" + StringUtils.bytesToHexString(bytes, " ")); ;
                        RespondCMD84(boxId);
                    }
                    else if (bytes[2] == 0x02)
                    {
                        // bytes[3] is the delay in seconds; 0 restarts without a /t argument.
                        Log.Instance.Info(string.Format("收到重启主机指令,{0}秒后重启", bytes[3]));
                        //重启系统
                        RestartSystem(bytes[3]);
                    }
                    else if (bytes[2] == 0x03)
                    {
                        Log.Instance.Info(string.Format("收到关闭主机指令,{0}秒后关机", bytes[3]));
                        //关闭系统
                        ShutdownSystem(bytes[3]);
                    }
                    else if (bytes[2] == 0xFF)
                    {
                        // The URL fills the len - 1 payload bytes after the subcommand byte. Only
                        // http or https values are stored and passed on to RequestQrcodeUrl.
                        string qrcodeUrl = System.Text.Encoding.ASCII.GetString(bytes, 3, len - 1);
                        Log.Instance.Info(qrcodeUrl);
                        if (qrcodeUrl.StartsWith("https://") || qrcodeUrl.StartsWith("http://"))
                        {
                            CommonModel.getInstance().PayUrl = qrcodeUrl;
                            HttpRequest.Instance.RequestQrcodeUrl();
                        }
                        else
                        {
                            Log.Instance.Info("无效的二维码地址");
                        }
                    }
                    else if (bytes[2] == 0x06)
                    {
                        // A valid frame is exactly 7 bytes: command, length, subcommand, hour,
                        // minute and two checksum bytes. Hours above 23 or minutes above 59 are
                        // only logged.
                        if (bytes.Length == 7)
                        {
                            var hour = bytes[3];
                            var minute = bytes[4];
                            if (hour <= 23 && minute <= 59)
                            {
                                Log.Instance.Info(string.Format("收到远程设置关机时间:{0:d2}时{1:d2}分", hour, minute));
                                CommonModel.getInstance().SetAutoShutdownTime(hour, minute);
                            }
                            else
                            {
                                Log.Instance.Info(string.Format("收到无效的关机时间指令:{0}时{1}分", hour, minute));
                            }
                        }
                        else
                        {
                            Log.Instance.Info("收到设置关机时间指令,但是指令无效:" + StringUtils.bytesToHexString(bytes, " "));
                        }
                    }
                    else if (bytes[2] == 0x07)
                    {
                        Log.Instance.Info("远程发起检查更新程序");

                        var updateMode = bytes[3];
                        UpdateMode mode = UpdateMode.checkOnly;
                        // Mode values 1 to 3 are cast to UpdateMode; 0 or anything above 3 keeps
                        // checkOnly.
                        if (updateMode > 0 && updateMode <= 3)
                        {
                            mode = (UpdateMode)updateMode;
                        }

                        var domain = "";
                        // When the payload is longer than subcommand plus mode, 30 bytes from
                        // offset 4 are read as a NUL-padded domain. A value with no dot, or with a
                        // dot only as its first character, is replaced by an empty string.
                        if (len > 2)
                        {
                            domain = System.Text.Encoding.ASCII.GetString(bytes, 4, 30).Trim('\0');
                            if (!string.IsNullOrEmpty(domain) && domain.IndexOf(".") > 0)
                            {
                                Log.Instance.Info(string.Format("指定更新服务器域名:{0}", domain));
                            }
                            else
                            {
                                domain = "";
                            }
                        }

                        // The version answer is not sent here; the version-check timer sends it
                        // later.
                        DelayToRespondVersionInfo(mode, domain);

                    }
                    else if (bytes[2] == 0x08)
                    {
                        var logupload = bytes[3];
                        Log.Instance.Info("远程拉取日志:" + logupload);
                        // The log-size answer goes out for every request, and an upload only
                        // starts for modes 1 to 3.
                        RespondLogInfo();
                        if (logupload > 0 && logupload <= 3)
                        {
                            LogUploadMode mode = (LogUploadMode)logupload;
                            HttpRequest.Instance.RequestUploadLogFile(mode);
                        }
                    }
                    else if (bytes[2] == 0x09)
                    {
                        Log.Instance.Info("远程查看玩家登录状态");
                        RespondUserLoginState();
                    }
                    else if (bytes[2] == 0x0A)//重启游戏大厅
                    {
                        Log.Instance.Info("远程重启游戏大厅");
                        // bytes[3] == 1 means the restart is skipped while a player is logged in;
                        // any other value restarts regardless. In both cases play time is saved
                        // before the restart.
                        if (bytes[3] == 1 && CommonModel.getInstance().User != null)
                        {
                            Log.Instance.Info("有玩家在线,放弃重启");
                            RespondRestartState(false);
                        }
                        else
                        {
                            RespondRestartState(true);
                            HttpRequest.Instance.RequestSaveTime();
                            CheckUpdate.Instance.RestartGame(true);
                        }
                    }
                    else if (bytes[2] == 0x0C)//下架
                    {
                        Log.Instance.Info("远程下架");

                        // Up to 30 NUL-padded ASCII bytes of comma-separated game ids. Strings of
                        // 3 characters or fewer are ignored, and the answer then reports No.
                        string deleteList = System.Text.Encoding.ASCII.GetString(bytes, 3, 30).Trim('\0');
                        List<int> deleteIds = null;
                        if (!string.IsNullOrEmpty(deleteList) && deleteList.Length > 3)
                        {
                            Log.Instance.Info(string.Format("下架列表:{0}", deleteList));
                            deleteIds = StringUtils.SplitIntStr(deleteList, ',');

                            CommonModel.getInstance().DeleteGames(deleteIds);
                        }
                        RespondDeleteGames(deleteIds);
                    }
                    else if (bytes[2] == 0x0D)//未成年在线验证开关
                    {
                        Log.Instance.Info("远程查询未成年验证开关");

                        var verifymode = bytes[3];
                        AdultVerifyType type = AdultVerifyType.Q;
                        // Verify modes 1 to 3 are cast; any other value falls back to Q.
                        if (verifymode > 0 && verifymode <= 3)
                        {
                            type = (AdultVerifyType)verifymode;
                        }

                        DelayToRespondAdultVerifyState(type);
                    }
                    else if (bytes[2] == 0x0E)
                    {
                        Log.Instance.Info("远程启动下载新游戏");
                        // The game id is a 16-bit integer right after the subcommand byte.
                        // Non-positive ids skip the lookup, and an answer is sent in every branch.
                        int gameid = BitConverter.ToInt16(bytes, 3);
                        GameSetting game = null;
                        if (gameid > 0)
                        {
                            game = LocalDataUtil.GetGameSettingById(gameid);
                        }
                        else
                        {
                            Log.Instance.Info(string.Format("游戏不存在:{0}", gameid));
                        }

                        // Only settings whose status is add start a download.
                        if (game != null && game.status == GameStatus.add)
                        {
                            Log.Instance.Info(string.Format("检查下载新游戏:{0}", gameid));
                            CheckUpdateNewGame.Instance.CheckDownloadNewGame(gameid);
                        }
                        else
                        {
                            Log.Instance.Info(string.Format("游戏不支持在线下载:{0}", gameid));
                        }
                       
                        RespondAddGame(gameid);
                    }
                    else if (bytes[2] == 0x0F)
                    {
                        Log.Instance.Info("远程查询游戏");
                        int gameid = BitConverter.ToInt16(bytes, 3);
                        RespondCheckGameExist(gameid);
                    }
                    else
                    {
                        Log.Instance.Info("未知远程参数命令:" + StringUtils.bytesToHexString(bytes, " ")); ;
                    }
                    break;
                // Button and seat reports. Subcommands 0x01 and 0x03 are echoed back as CMD0x89
                // acknowledgements. Subcommands 0x02 and 0x04, the values RequestButtonState and
                // RequestSeatState send, are not echoed.
                case SerialPortConstants.CMD0x09:
                    var index = bytes[3];
                    var state = bytes[4];
                    if (bytes[2] == 0x01 || bytes[2] == 0x02)
                    {
                        if (bytes[2] == 0x01)
                        {
                            SendData(SerialPortConstants.CMD0x89, new byte[] { bytes[2], bytes[3], bytes[4] });
                        }
                        Log.Instance.Info("按键状态,位置=" + index + ",状态=" + state);
                        // Only button index 1 drives press timing; reports for other indexes are
                        // just logged.
                        if (index == 0x01)
                        {
                            if (state == 0x01)
                            {
                                ButtonDown();
                            }
                            else
                            {
                                ButtonUp();
                            }
                        }

                    }else if (bytes[2] == 0x03 || bytes[2] == 0x04)
                    {
                        if (bytes[2] == 0x03)
                        {
                            SendData(SerialPortConstants.CMD0x89, new byte[] { bytes[2], bytes[3], bytes[4] });
                        }
                        Log.Instance.Info(string.Format("座位状态,位置={0},状态={1}", index, state));
                        // Any non-zero state is passed as true.
                        CommonModel.getInstance().UpdateSeatState(index, state > 0);
                    }
                    break;
                default:
                    Log.Instance.Info("未知命令:" + StringUtils.bytesToHexString(bytes, " ")); ;
                    break;
            }
        }


        private void ButtonDown()
        {
            //一直计时
            buttonPressTime = Time.time;
            // The timer only polls the hold duration; ButtonUp removes it.
            AddButtonPressTimer();
        }

        private void ButtonUp()
        {
            RemoveButtonPressTimer();
            // A release with no recorded press, or after a long press already triggered a restart,
            // does nothing more.
            if (buttonPressTime == 0)
            {
                return;
            }
            var duration = Time.time - buttonPressTime;
            buttonPressTime = 0;
            // Releases under one second count as a short press and close the game. Longer holds
            // that ended before the restart threshold do nothing.
            if (duration < 1)
            {
                Log.Instance.Info("玩家尝试按键退出游戏");
                CommonModel.getInstance().CloseGame();
            }
        }

        private void AddButtonPressTimer()
        {
            if (timerButtonPressId == 0)
            {
                // The effectively endless countdown is used only for its per-tick callback. The id
                // guard stops repeated ButtonDown calls from creating a second timer.
                timerButtonPressId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, UpdateRemainsTime);
            }
        }

        private void UpdateRemainsTime(float remainSeconds)
        {
            if (buttonPressTime == 0)
            {
                return;
            }
            // Fires once: buttonPressTime is reset and the timer removed before RestartSystem, so
            // later ticks and the eventual ButtonUp do nothing. For example, a press at 10.0
            // restarts on the first tick at or after 18.0.
            if (Time.time - buttonPressTime >= longPressShutdownDuration)
            {
                buttonPressTime = 0;
                RemoveButtonPressTimer();
                Log.Instance.Info("长按按键重启主机");
                RestartSystem(1);
            }
        }

        private void RemoveButtonPressTimer()
        {
            if (timerButtonPressId > 0)
            {
                TimerUtils.getInstance().removeTimer(timerButtonPressId);
                timerButtonPressId = 0;
            }
        }

        /// <summary>
        /// 重启计算机
        /// </summary>
        /// <param name="seconds"></param>
        public void RestartSystem(int seconds)
        {
            // Calls CloseSwitch and saves play time before scheduling the restart, then kills the
            // process guard. A delay of 5 gives "/r /t 5", and 0 or less gives an immediate "/r".
            ChargeSerialPort.Instance.CloseSwitch();
            HttpRequest.Instance.RequestSaveTime();
            if (seconds > 0)
            {
                ExcuteShutdownCmd(string.Format("/r /t {0}", seconds));
            }
            else
            {
                ExcuteShutdownCmd("/r");
            }
            ProcessGuard.Kill();
            Log.Instance.Info("远程重启计算机");
        }

        /// <summary>
        /// 关闭计算机
        /// </summary>
        /// <param name="seconds"></param>
        public void ShutdownSystem(int seconds)
        {
            // Same sequence as RestartSystem, but with /s, so the machine powers off instead.
            ChargeSerialPort.Instance.CloseSwitch();
            HttpRequest.Instance.RequestSaveTime();
            if (seconds > 0)
            {
                ExcuteShutdownCmd(string.Format("/s /t {0}", seconds));
            }
            else
            {
                ExcuteShutdownCmd("/s");
            }
            ProcessGuard.Kill();
            Log.Instance.Info("远程关闭计算机");
        }

        /// <summary>
        /// Time.time of the last parameterless ShutdownSystem call; 0 until the first one.
        /// </summary>
        float ShutdownExcuteTime = 0;

        /// <summary>
        /// 关闭计算机
        /// </summary>
        public void ShutdownSystem()
        {
            // Calls within 3 seconds of the previous one return early, so several triggers produce
            // only one shutdown.
            if (ShutdownExcuteTime > 0 && (Time.time - ShutdownExcuteTime) < 3)//有可能执行多个关机,避免重复发起关机
            {
                return;
            }
            ShutdownExcuteTime = Time.time;

            ChargeSerialPort.Instance.CloseSwitch();
            HttpRequest.Instance.RequestSaveTime();
            //延时2秒关机
            ExcuteShutdownCmd($"/s /t {2}");
            ProcessGuard.Kill();
            Log.Instance.Info("关机时间已到,自动关闭计算机");
        }

        /// <summary>
        /// 取消关机
        /// </summary>
        public void CancelShudownSystem()//shutdown /a
        {
            // shutdown.exe /a aborts a shutdown or restart that is still waiting out its delay.
            ExcuteShutdownCmd("/a");
            Log.Instance.Info("取消远程关闭计算机");
        }

        private void ExcuteShutdownCmd(string arg)
        {
            // Starts shutdown.exe and returns without waiting for it to finish.
            System.Diagnostics.Process.Start("shutdown.exe", arg);
        }

        /// <summary>
        /// 读取二维码url
        /// </summary>
        public void RequestQRCodeUrl()
        {
            // Subcommand 0xFF matches the CMD0x04 branch that stores an incoming http or https
            // URL.
            SendData(SerialPortConstants.CMD0x84, new byte[] { 0xFF });
        }

        /// <summary>
        /// 读取按键状态
        /// </summary>
        /// <param name="index"></param>
        public void RequestButtonState(byte index = 0)
        {
            // Payload is subcommand 0x02, the button index (0 by default) and 0xFF.
            SendData(SerialPortConstants.CMD0x89, new byte[] { 0x02, index, 0xFF });
        }


        /// <summary>
        /// 读取座位状态
        /// </summary>
        /// <param name="index"></param>
        public void RequestSeatState(byte index = 0)
        {
            SendData(SerialPortConstants.CMD0x89, new byte[] { 0x04, index, 0xFF });
        }

        /// <summary>
        /// 响应读取联网状态指令
        /// </summary>
        /// <param name="bytes"></param>
        private void RespondCMD0x00(byte[] bytes)
        {
            // 33-byte answer: 0x01, eight zero bytes, then the 24 request bytes starting at
            // bytes[3]. The request must therefore hold at least 27 bytes.
            byte[] resp = new byte[33]; //0x01 + 32
            resp[0] = 0x01;
            resp[1] = 0x00;
            resp[2] = 0x00;
            resp[3] = 0x00;
            resp[4] = 0x00;
            resp[5] = 0x00;
            resp[6] = 0x00;
            resp[7] = 0x00;
            resp[8] = 0x00;
            Array.Copy(bytes, 3, resp, 9, 24);
            SendData(SerialPortConstants.CMD0x80, resp);
        }

        /// <summary>
        /// 返回主板ID
        /// </summary>
        /// <param name="id">byte[4]: 主板ID</param>
        private void RespondCMD84(int id)
        {
            byte[] bytes = new byte[5];
            bytes[0] = 0x01;
            // Four bytes in BitConverter order follow the 0x01 marker. For example, 0x27ab gives
            // 01 AB 27 00 00 on a little-endian machine.
            byte[] ldata = BitConverter.GetBytes(id);
            Array.Copy(ldata, 0, bytes, 1, ldata.Length);
            SendData(SerialPortConstants.CMD0x84, bytes);
        }

        /// <summary>
        /// 返回玩家信息
        /// </summary>
        /// <param name="msg"></param>
        private void RespondUserInfo(string msg)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(msg);
            byte[] cache = new byte[30]; //玩家昵称8个汉字
            Array.Copy(bytes, 0, cache, 0, bytes.Length);
            byte[] resp = new byte[31];
            resp[0] = 0x0A;
            Array.Copy(cache, 0, resp, 1, cache.Length);
            SendData(SerialPortConstants.CMD0x84, resp);
        }


        /// <summary>
        /// 延时返回版本信息
        /// </summary>
        private void DelayToRespondVersionInfo(UpdateMode mode, string domain)
        {
            // The update check starts first, and the timer then waits for its result.
            CheckUpdate.Instance.CheckAndUpdateVersion(mode, domain);
            AddCheckVersionTimer();
        }

        /// <summary>
        /// 0 means no version timer is running; the start time lets the update callback measure how
        /// long the size has been missing.
        /// </summary>
        int CheckVersionTimerId = 0;
        float CheckVersionStartTime = 0;
        private void AddCheckVersionTimer()
        {
            if (CheckVersionTimerId == 0)
            {
                // 5-second countdown ticking every 0.2 s. A second request while one is pending
                // neither restarts the timer nor resets the start time.
                CheckVersionTimerId = TimerUtils.getInstance().setCountdown(5, CheckVersionTimerComplete, CheckVersionTimerUpdate, 0.2f);
                CheckVersionStartTime = Time.time;
            }
        }
        private void RemoveCheckVersionTimer()
        {
            if (CheckVersionTimerId > 0)
            {
                TimerUtils.getInstance().removeTimer(CheckVersionTimerId);
                CheckVersionTimerId = 0;
            }
        }

        private void CheckVersionTimerUpdate(float remainSeconds)
        {
            var newversion = CheckUpdate.Instance.NewVersion;
            var size = CheckUpdate.Instance.NewVersionSize;
            // Answers as soon as a new version string appears, but while the size is still 0 it
            // waits until 2 s have passed. For example, a version found at 0.4 s with size 0
            // waits, and at 2.0 s it answers even with size 0. A size of 12.5 is sent as "12.50M".
            if (!string.IsNullOrEmpty(newversion))
            {
                if(size==0 && (Time.time - CheckVersionStartTime) < 2)
                {
                    //文件大小2秒后才有可能赋值
                    return;
                }
                RemoveCheckVersionTimer();
                RespondVersionInfo("v" + UpdateUtil.CurrentVersion, "v" + newversion, size.ToString("f2") + "M");
            }
        }
        private void CheckVersionTimerComplete()
        {
            // Reached when no new version appeared within 5 seconds. Only the id is cleared, and
            // the fallback answer reports "unknow" with size "0".
            CheckVersionTimerId = 0;
            RespondVersionInfo("v" + UpdateUtil.CurrentVersion, "unknow", "0");
        }

        /// <summary>
        /// 返回版本信息
        /// </summary>
        /// <param name="currentVersion">当前版本</param>
        /// <param name="newVersion">新的版本</param>
        /// <param name="newVersionSize">更新包大小</param>
        private void RespondVersionInfo(string currentVersion, string newVersion, string newVersionSize)
        {
            byte[] currentVerBytes = Encoding.ASCII.GetBytes(currentVersion);
            byte[] newVerBytes = Encoding.ASCII.GetBytes(newVersion);
            byte[] newVerSizeBytes = Encoding.ASCII.GetBytes(newVersionSize);
            // Three 10-byte zero-padded ASCII fields at offsets 0, 10 and 20. A longer string
            // spills into the next field, and for the last field Array.Copy throws.
            byte[] cache = new byte[30];
            Array.Copy(currentVerBytes, 0, cache, 0, currentVerBytes.Length);
            Array.Copy(newVerBytes, 0, cache, 10, newVerBytes.Length);
            Array.Copy(newVerSizeBytes, 0, cache, 10 * 2, newVerSizeBytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        private void DelayToRespondAdultVerifyState(AdultVerifyType mode)
        {
            // Resetting to None lets the polling timer tell when the HTTP answer has set a real
            // state.
            CommonModel.getInstance().AdultVerifyState = AdultVerifyType.None;
            HttpRequest.Instance.RequestAdultVerify(mode);
            AddCheckAdultVerifyTimer();
        }

        int CheckAdultVerifyTimerId = 0;
        private void AddCheckAdultVerifyTimer()
        {
            if (CheckAdultVerifyTimerId == 0)
            {
                // Polls every 0.2 s for up to 5 seconds; the id guard stops a second request from
                // starting another timer.
                CheckAdultVerifyTimerId = TimerUtils.getInstance().setCountdown(5, CheckAdultVerifyTimerComplete, CheckAdultVerifyTimerUpdate, 0.2f);
            }
        }
        private void RemoveCheckAdultVerifyTimer()
        {
            if (CheckAdultVerifyTimerId > 0)
            {
                TimerUtils.getInstance().removeTimer(CheckAdultVerifyTimerId);
                CheckAdultVerifyTimerId = 0;
            }
        }

        private void CheckAdultVerifyTimerUpdate(float remainSeconds)
        {

            var state = CommonModel.getInstance().AdultVerifyState;
            if (state != AdultVerifyType.None)
            {
                RemoveCheckAdultVerifyTimer();
                // Only Y reports "Yes"; any other state except None reports "No".
                RespondAdultVerifyInfo(state == AdultVerifyType.Y ? "Yes" : "No");
            }
        }
        private void CheckAdultVerifyTimerComplete()
        {
            CheckAdultVerifyTimerId = 0;
            // No state arrived within 5 seconds, so "Fail" is sent.
            RespondAdultVerifyInfo("Fail");
        }

        /// <summary>
        /// 返回未成年在线验证状态
        /// </summary>
        /// <param name="state">验证状态</param>
         private void RespondAdultVerifyInfo(string state)
        {
            byte[] stateByytes = Encoding.ASCII.GetBytes(state);
            // The state string must fit in 10 bytes or Array.Copy throws.
            byte[] cache = new byte[10];
            Array.Copy(stateByytes, 0, cache, 0, stateByytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        /// <summary>
        /// 返回最近的日志大小
        /// </summary>
        private void RespondLogInfo()
        {
            var logPath = Application.consoleLogPath;

            long shortSize = 0;
            long lastSize = 0;
            string shortSizeStr = "0";
            string lastSizeStr = "0";
            long sizeM = 1024 * 1024;
            // Sizes above 1 MiB are shown in M, otherwise in K, with two decimals. For example,
            // 1,572,864 bytes gives "1.50M" and 2048 gives "2.00K". Exactly 1,048,576 bytes gives
            // "1024.00K", and a missing file stays "0".
            if (File.Exists(logPath))
            {
                shortSize = new FileInfo(logPath).Length;
                shortSizeStr = shortSize > sizeM ? ((shortSize * 1.0f / sizeM).ToString("f2") + "M") : ((shortSize * 1.0f / 1024).ToString("f2") + "K");
            }
            // The previous log is looked up in the same folder as the current console log.
            logPath = Path.Combine(Path.GetDirectoryName(logPath), "Player-prev.log");
            if (File.Exists(logPath))
            {
                lastSize = new FileInfo(logPath).Length;
                lastSizeStr = lastSize > sizeM ? ((lastSize * 1.0f / sizeM).ToString("f2") + "M") : ((lastSize * 1.0f / 1024).ToString("f2") + "K");
            }

            byte[] shortSizeBytes = Encoding.ASCII.GetBytes(shortSizeStr);
            byte[] lastSizeBytes = Encoding.ASCII.GetBytes(lastSizeStr);
            // Two 10-byte fields: the current log size at 0 and the previous one at 10.
            byte[] cache = new byte[20];
            Array.Copy(shortSizeBytes, 0, cache, 0, shortSizeBytes.Length);
            Array.Copy(lastSizeBytes, 0, cache, 0 + 10, lastSizeBytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }


        /// <summary>
        /// 返回玩家登录状态
        /// </summary>
        private void RespondUserLoginState( )
        {
            var user = CommonModel.getInstance().User;
            var loginState = user != null ? "Yes" : "No";
            var saveTime = "00:00";
            if (user != null && user.saveTime > 0)
            {
                // Splits saveTime into two-digit parts; for example, 125 gives "02:05". A missing
                // user or zero time keeps "00:00".
                saveTime = (user.saveTime / 60).ToString("d2") + ":" + (user.saveTime % 60).ToString("d2");
            }

            byte[] loginStateBytes = Encoding.ASCII.GetBytes(loginState);
            byte[] saveTimeBytes = Encoding.ASCII.GetBytes(saveTime);
            byte[] cache = new byte[20];
            Array.Copy(loginStateBytes, 0, cache, 0, loginStateBytes.Length);
            // "Yes" or "No" fills the first 10 bytes and the time the next 10.
            Array.Copy(saveTimeBytes, 0, cache, 10, saveTimeBytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }


        /// <summary>
        /// 返回重启游戏状态
        /// </summary>
        private void RespondRestartState(bool succ)
        {
            var stateStr = succ ? "Yes" : "No";

            byte[] stateByytes = Encoding.ASCII.GetBytes(stateStr);
            byte[] cache = new byte[10];
            Array.Copy(stateByytes, 0, cache, 0, stateByytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        /// <summary>
        /// 删除游戏状态
        /// </summary>
        private void RespondDeleteGames(List<int> deleteIds)
        {
            if (deleteIds != null && deleteIds.Count > 0)
            {
                // Removes ids that have no local game setting, and steps i back after RemoveAt so
                // the next element is not skipped. For example, [3, 9, 4] with 9 unknown leaves
                // [3, 4] and answers "3,4". The caller's list is changed in place.
                for (var i = 0; i < deleteIds.Count; i++)
                {
                    if (LocalDataUtil.GetGameSettingById(deleteIds[i]) == null)//该游戏不存在,则删除
                    {
                        deleteIds.RemoveAt(i);
                        i--;
                    }
                }
            }
            // A null or emptied list answers "No"; the joined text must fit in 30 bytes.
            var stateStr = (deleteIds == null || deleteIds.Count == 0) ? "No" : string.Join(",", deleteIds);

            byte[] stateByytes = Encoding.ASCII.GetBytes(stateStr);
            byte[] cache = new byte[30];
            Array.Copy(stateByytes, 0, cache, 0, stateByytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        /// <summary>
        /// 在线添加游戏
        /// </summary>
        /// <param name="gameId"></param>
        private void RespondAddGame(int gameId)
        {
            var gameSetting = LocalDataUtil.GetGameSettingById(gameId);
            var updateExist = CheckUpdateNewGame.Instance.CheckGameIsExist(gameId);
            string msg = gameId + ":" + ((gameSetting != null) ? "Yes" : "No");
            // While any new-game download runs, its own id and floored percentage are reported,
            // which may belong to a different game; for example, progress 0.537 gives "7:53%".
            // Otherwise "Exist" wins over the Yes/No setting check.
            if (NewGameUpdateUtil.Updating)
            {
                int downloadGameId;
                float progress;
                NewGameUpdateUtil.GetDownloadProgress(out downloadGameId, out progress);
                msg = string.Format("{0}:{1}%", downloadGameId, Mathf.Floor(progress * 100));
            }
            else if (updateExist)
            {
                msg = gameId + ":Exist";
            }

            byte[] stateByytes = Encoding.ASCII.GetBytes(msg);
            byte[] cache = new byte[20];
            Array.Copy(stateByytes, 0, cache, 0, stateByytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        /// <summary>
        /// 检查游戏是否存在状态
        /// </summary>
        private void RespondCheckGameExist(int gameId)
        {
            var gameSetting = LocalDataUtil.GetGameSettingById(gameId);
            bool exist = false;
            // Yes requires both a local setting and an existing file at its exe path.
            if (gameSetting != null && File.Exists(gameSetting.exe))
            {
                exist = true;
            }
            Log.Instance.Info(string.Format("远程检查游戏{0}是否已存在:{1}", gameId, exist));
            string msg = gameId + ":" + (exist ? "Yes" : "No");

            byte[] stateByytes = Encoding.ASCII.GetBytes(msg);
            byte[] cache = new byte[20];
            Array.Copy(stateByytes, 0, cache, 0, stateByytes.Length);
            SendData(SerialPortConstants.CMD0x84, cache);
        }

        /// <summary>
        /// 发送指令数据
        /// </summary>
        private void SendData(byte cmd, byte[] dataBytes, bool logData = false)
        {
            // The datagram is cmd, length byte, data, then a 16-bit checksum over the first length
            // + 2 bytes, wrapped by the ushort cast. For example, cmd 0x85 with data 03 00 sums
            // 0x85 + 0x02 + 0x03 = 0x8A, giving 85 02 03 00 8A 00. The data must be under 256
            // bytes to fit the length byte.
            byte[] datagram = new byte[dataBytes.Length + 4];
            datagram[0] = cmd;
            datagram[1] = (byte)dataBytes.Length;
            Array.Copy(dataBytes, 0, datagram, 2, dataBytes.Length);
            //校验和
            ushort checkSum = 0;
            int cn = dataBytes.Length + 2;
            for (var i = 0; i < cn; i++)
            {
                checkSum = (ushort)(checkSum + datagram[i]);
            }
            Array.Copy(System.BitConverter.GetBytes(checkSum), 0, datagram, dataBytes.Length + 2, 2);

            if (encrypt)
            {
                byte[] encryptBytes = StringUtils.DESEncrypt(datagram, decryptKeys, decryptKeys);
                // Start byte, cipher length, ciphertext, two checksum bytes and an end byte: five
                // bytes of framing, matching the Length - 5 that ReceiveWeimaqiData strips.
                byte[] fullData = new byte[encryptBytes.Length + 5];
                //开头
                fullData[0] = 0xAA;
                //区间长度
                fullData[1] = (byte)encryptBytes.Length;
                Array.Copy(encryptBytes, 0, fullData, 2, encryptBytes.Length);
                // The outer checksum starts from the cipher length and then adds every cipher
                // byte.
                checkSum = (byte)encryptBytes.Length;
                for (int i = 0; i < encryptBytes.Length; i++)
                {
                    checkSum = (ushort)(checkSum + encryptBytes[i]);
                }
                Array.Copy(System.BitConverter.GetBytes(checkSum), 0, fullData, encryptBytes.Length + 2, 2);

                fullData[fullData.Length - 1] = 0xAB;
                SerialPortUtils.getInstance().SendData(fullData);
                // Only the encrypted path can log the sent frame.
                if (logData)
                {
                    Log.Instance.Info("Send Data:" + StringUtils.bytesToHexString(fullData, " "));
                }
            }
            else
            {
                // The plain frame wraps the datagram with 0xAA and 0xAB only, matching the receive
                // side's removal of one byte at each end.
                byte[] fullData = new byte[datagram.Length + 2];
                fullData[0] = 0xAA;
                Array.Copy(datagram, 0, fullData, 1, datagram.Length);
                fullData[fullData.Length - 1] = 0xAB;
                SerialPortUtils.getInstance().SendData(fullData);
            }
        }

        /// <summary>
        /// 模拟按键
        /// </summary>
        /// <param name="keyNum">按键数字32,2,16,4,0x80,0x40,0x20,0x10,
        /// 第二排8 第一排8</param>
        public void SimulateKeyPress(int keyNum)
        {
            // The value is treated as a bit mask of the first row of keys; bits above 0xFF are
            // lost in the byte cast.
            handleKey((byte)keyNum, false);
        }

        private void handleKey(byte value, bool second = false)
        {
            //8个byte
            for (int i = 0; i < 8; i++)
            {
                byte k = bits[i];
                if ((value & k) == k)
                {
                    // Bit 0x80 (i = 0) maps to key 7 and bit 0x01 to key 0, plus 8 for the second
                    // row. handlerInput gets num + 1 because it subtracts one. For example, 0x21
                    // fires keys 5 and 0.
                    int num = 8 - i - 1 + (second ? 8 : 0);
                    handlerInput(new byte[] { (byte)(num + 1) });
                }
            }
        }

        /// <summary>
        /// 添加按键点击事件
        /// </summary>
        public void SimulateKeyDown(int keyNum)
        {
            // keyNum is 1-based; values outside 1 to 16 are ignored by handlerInput.
            handlerInput(new byte[] { (byte)keyNum });
        }

        private void handlerInput(byte[] dataBytes)
        {
            float time = Time.time;
            for (int i = 0; i < dataBytes.Length; i++)
            {
                // Each 1-based number refreshes the key's last-seen time. KeyDown is only sent on
                // the change from released, so repeated reports of a held key keep it down without
                // repeating KeyDown.
                int keyNum = dataBytes[i] - 1; //0-7 8-15
                if (keyNum < 0 || keyNum >= 16)
                {
                    continue;
                }
                keyTimes[keyNum] = time;
                if (!keyStates[keyNum])
                {
                    keyStates[keyNum] = true;
                    model.serialport.SerialPortModel.getInstance().KeyDown(keyNum);
                }
            }
            // The release timer starts after at least one key has been refreshed, and stays single
            // through the id check.
            if (keyTimerId == 0)
            {
                addTimer();
            }
        }

        /// <summary>
        /// 检查按键是否松开
        /// </summary>
        /// <param name="remains"></param>
        private void checkKeyUpInterval(float remains)
        {
            int num = 16;
            float upDuration = 0.1f;
            bool loopCheck = false;
            float time = Time.time;
            for (int i = 0; i < num; i++)
            {
                if (keyStates[i])
                {
                    // Keys whose last report is at least 0.1 s old are released with KeyUp. For
                    // example, reports at 5.00 and 5.08 release on the first tick at or after
                    // 5.18.
                    if (time - keyTimes[i] >= upDuration)
                    {
                        keyTimes[i] = 0;
                        keyStates[i] = false;
                        model.serialport.SerialPortModel.getInstance().KeyUp(i);
                    }
                    else if (!loopCheck)
                    {
                        loopCheck = true;
                    }
                }
            }
            // Once no key remains held, the timer is removed; the next handlerInput starts it
            // again.
            if (!loopCheck)
            {
                removeTimer();
            }
        }

        private float[] keydownDurations;
        private void handlerByte(byte lastValue, byte newValue, int index)
        {
            if (lastValue.Equals(newValue))
            {
                return;
            }
            for (int i = 0; i < 8; i++)
            {
                byte k = bits[i];
                bool state1 = (lastValue & k) == k;
                bool state2 = (newValue & k) == k;
                int gkeyNum = index * 8 + i;
                if (!state1 && state2)
                {
                    keydownDurations[gkeyNum] = 0.001f;
                    model.serialport.SerialPortModel.getInstance().KeyDown(gkeyNum);

                }
                else if (state1 && !state2)
                {
                    keydownDurations[gkeyNum] = 0;
                    model.serialport.SerialPortModel.getInstance().KeyUp(gkeyNum);
                }
            }
        }

        private void serialportKeydownInterval(float remains)
        {

            int num = 8;
            bool loopCheck = false;
            float duration;
            for (int i = 0; i < num; i++)
            {
                duration = keydownDurations[i];
                if (duration != 0)
                {
                    if (!loopCheck)
                    {
                        loopCheck = true;
                    }
                    keydownDurations[i] += Time.fixedDeltaTime;

                    if (duration < 0.5f && keydownDurations[i] >= 0.5f)
                    {
                        if (serialPortKeyHandler.onSerialPortKeyDownHandler != null)
                        {
                            serialPortKeyHandler.onSerialPortKeyDownHandler(i + 1);
                        }
                    }
                    else if (duration > 0.5f)
                    {
                        int times1 = (int)((duration - 0.5f) / 0.1f);
                        var times2 = (int)((keydownDurations[i] - 0.5f) / 0.1f);
                        if (times1 < times2)
                        {
                            if (serialPortKeyHandler.onSerialPortKeyDownHandler != null)
                            {
                                serialPortKeyHandler.onSerialPortKeyDownHandler(i + 1);
                            }
                        }
                    }
                }
            }

            if (!loopCheck)
            {
                removeTimer();
            }
        }


        private void addTimer()
        {
            if (keyTimerId == 0)
            {
                // An endless countdown used only for its callback, which runs each fixed-delta
                // interval.
                keyTimerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, checkKeyUpInterval, Time.fixedDeltaTime);
            }
        }

        private void removeTimer()
        {
            if (keyTimerId > 0)
            {
                TimerUtils.getInstance().removeTimer(keyTimerId);
                keyTimerId = 0;
            }
        }
    }
}
