using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using common;
using module.serialport;
using UnityEngine;
using Xunit;
using SerialPortModel = model.serialport.SerialPortModel;

/// <summary>The payment box and the charging relay (stubs/Devices on socat ptys), power control and serial keys.</summary>
public class SerialDeviceTests
{
    [Fact]
    public void PaymentBoxLinkAnswersTheBox()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk);
        dev.Send("status 0");
        dev.Expect("box< 80 21 01");
        Assert.True(CommonModel.getInstance().Online);

        SerialPortModuleController.getInstance().RequestQRCodeUrl();
        dev.Expect("box< 84 01 FF");
        Assert.True(dev.Pump(() => CommonModel.getInstance().DeviceId == "SIM10001"));
        Assert.Equal("https://pay.example/qr?device_name=SIM10001", CommonModel.getInstance().PayUrl);

        dev.Send("remote 01");
        dev.Expect("box< 84 05 01 AB 27 00 00");
        dev.Send("remote 09");
        dev.Expect("box< 84 14 4E 6F 00"); // "No":没有玩家登录

        dev.Send("seat 2 1");
        dev.Expect("box< 89 03 03 02 01");
        SerialPortModuleController.getInstance().RequestSeatState(2);
        dev.Expect("box< 89 03 04 02 FF");
        dev.Expect("box> 09 03 04 02 01");
        Assert.DoesNotContain(StandInHost.Exceptions, e => e.StackTrace.Contains("module.serialport"));
    }

    [Fact]
    public void PaymentIsRefusedUnlessTheDeviceIsValidAndAPlayerIsOn()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk);
        var model = CommonModel.getInstance();
        dev.Send("qr");
        Assert.True(dev.Pump(() => model.DeviceId == "SIM10001"));
        Assert.False(model.IsDeviceValid); // 桩设备名不通过编号检查
        dev.Send("pay 3");
        dev.Expect("box< 85 02 00 00");

        typeof(CommonModel).GetProperty("IsDeviceValid").SetValue(model, true);
        try
        {
            model.User = new UserInfo { openid = "o-test", nickname = "tester" };
            dev.Send("pay 3");
            dev.Expect("box< 85 02 03 00");
            dev.Expect("box> 85 01 01");
            Assert.True(dev.Pump(() => model.PayValue == 0 && Logged("支付完成,发货.")));
        }
        finally
        {
            model.User = null;
            typeof(CommonModel).GetProperty("IsDeviceValid").SetValue(model, false);
        }
    }

    [Fact]
    public void UndecryptableFrameSendsPairingAndTheBoxIsHeardAfterwards()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk);
        dev.Send("key OTHERKEY");
        dev.Send("status 0");
        dev.Expect("box< CC 01 07 59 4F 55 52 5F 49 44 00"); // appId "YOUR_ID"
        dev.Send("status 0");
        dev.Expect("box< 80 21 01");
    }

    [Fact]
    public void ButtonShortPressClosesGameLongPressRestarts()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk);
        int closed = 0;
        var observer = new ModelMessageObserver(new[] { EventName.CLOSE_GAME }, m => closed++) { Enable = true };
        try
        {
            dev.Send("button 1 1");
            dev.Send("button 1 0");
            dev.Expect("box< 89 03 01 01 00");
            Assert.True(dev.Pump(() => closed == 1));

            dev.Send("button 1 1");
            dev.Expect("box< 89 03 01 01 01");
            StandInHost.RunSeconds(8.5f);
            Assert.Contains("/r /t 1", dev.Shutdowns(1));
            Assert.Equal(1, closed);
        }
        finally
        {
            observer.Destroy();
        }
    }

    [Fact]
    public void PowerControlTurnsTheRelayOffAndRunsShutdown()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk, relay: true);
        var serial = SerialPortModuleController.getInstance();
        // 控制器是单例,比引擎的重置活得久:清掉前一个用例的关机时间
        typeof(SerialPortModuleController).GetField("ShutdownExcuteTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(serial, 0f);
        serial.ShutdownSystem();
        serial.ShutdownSystem();
        serial.ShutdownSystem(5);
        serial.RestartSystem(0);
        serial.CancelShudownSystem();
        Assert.Equal(new[] { "/a", "/r", "/s /t 2", "/s /t 5" }, dev.Shutdowns(4).OrderBy(a => a, StringComparer.Ordinal));
        dev.Expect("relay< A0 01 00 A1");
        Assert.True(dev.Pump(() => Logged("充电口关闭成功")));
    }

    [Fact]
    public void ChargingRelayResendsUntilEchoedAndReopensAfterFiveFailures()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk, relay: true);
        dev.Send("echo off");
        ChargeSerialPort.Instance.OpenSwitch();
        for (int i = 0; i < 5; i++) dev.Expect("relay< A0 01 01 A2");
        Assert.True(dev.Pump(() => Logged("充电端口持续无响应,尝试重新打开端口"), 12));
        dev.Send("echo on");
        Assert.True(dev.Pump(() => Logged("充电口开启成功"), 6));
        Assert.Equal("open", typeof(ChargeSerialPort).GetField("CurrentSwitchState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(ChargeSerialPort.Instance).ToString());
    }

    [Fact]
    public void QuitWithTheChargingSwitchOpenClosesIt()
    {
        using var kiosk = new Kiosk();
        using var dev = new Devices(kiosk, relay: true);
        ChargeSerialPort.Instance.OpenSwitch();
        dev.Expect("relay< A0 01 01 A2");
        Assert.True(dev.Pump(() => Logged("充电口开启成功")));
        StandInHost.Reset(); // 退出:OnApplicationQuit,随后场景销毁,不再有帧
        dev.Expect("relay< A0 01 00 A1");
    }

    [Fact]
    public void RelayPluggedInAfterTheStartIsReachedOnceItsPortAppears()
    {
        using var kiosk = new Kiosk();
        CommonModel.getInstance().ReadSerialPortConfig().ChargePort = 2;
        StandInHost.RunSeconds(1f); // COM2 is not there yet
        ChargeSerialPort.Instance.CloseSwitch();
        StandInHost.RunSeconds(3f);
        using var dev = new Devices(kiosk, relay: true);
        dev.Expect("relay< A0 01 00 A1", 15);
        Assert.True(dev.Pump(() => Logged("充电口关闭成功")));
    }

    [Fact]
    public void RestartWithASavedShutdownTimeStillHearsTheBox()
    {
        string folder;
        using (var kiosk = new Kiosk())
        {
            folder = kiosk.Folder;
            DateTime soon = DateTime.Now.AddMinutes(3);
            CommonModel.getInstance().SetAutoShutdownTime(soon.Hour, soon.Minute);
        }
        using var again = new Kiosk(folder);
        using var dev = new Devices(again);
        dev.Send("qr");
        Assert.True(dev.Pump(() => CommonModel.getInstance().DeviceId == "SIM10001"));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void SerialKeysPressAndReleaseThroughTheModel()
    {
        using var kiosk = new Kiosk();
        var events = new List<string>();
        var model = SerialPortModel.getInstance();
        var observer = new ModelMessageObserver(new[] { ModelMessageType.SERIAL_PORT_KEY_DOWN, ModelMessageType.SERIAL_PORT_KEY_UP },
            m => events.Add(m.Substring(16) + model.KeyNum)) { Enable = true };
        try
        {
            SerialPortModuleController.getInstance().SimulateKeyPress(0x05);
            SerialPortModuleController.getInstance().SimulateKeyDown(16);
            Assert.Equal(new[] { "DOWN2", "DOWN0", "DOWN15" }, events);
            StandInHost.RunSeconds(0.3f);
            Assert.Equal(new[] { "DOWN2", "DOWN0", "DOWN15", "UP0", "UP2", "UP15" }, events);
        }
        finally
        {
            observer.Destroy();
        }
    }

    static bool Logged(string text)
    {
        return File.Exists(Application.consoleLogPath) && File.ReadAllText(Application.consoleLogPath).Contains(text);
    }

    /// <summary>stubs/Devices linked as COM1 (and COM2) in the kiosk's folder; the kiosk's frames step in real time.</summary>
    sealed class Devices : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly string folder;

        public Devices(Kiosk kiosk, bool relay = false)
        {
            folder = kiosk.Folder;
            if (relay)
            {
                CommonModel.getInstance().ReadSerialPortConfig().ChargePort = 2; // ChargeSerialPort.Start读取
            }
            string dll = Path.Combine(AppContext.BaseDirectory, "Devices.dll"); // the tests reference stubs/Devices
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in new[] { dll, "--dir", folder, "--relay", relay ? "COM2" : "-" }) info.ArgumentList.Add(a);
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.Equal("ready", lines.Take(new CancellationTokenSource(10000).Token));
            Assert.True(Pump(() => SerialPortUtils.getInstance().IsOpen, 5), "COM1 not opened");
        }

        public void Send(string command) { process.StandardInput.WriteLine(command); }

        /// <summary>Runs frames until a stand-in line starting with prefix comes.</summary>
        public void Expect(string prefix, float seconds = 5)
        {
            var seen = new List<string>();
            Assert.True(Pump(() => { while (lines.TryTake(out string l)) { seen.Add(l); if (l.StartsWith(prefix)) return true; } return false; }, seconds),
                "expected " + prefix + ", saw:\n" + string.Join("\n", seen));
        }

        /// <summary>Frames paced to real time (about 3x) until the condition holds.</summary>
        public bool Pump(Func<bool> condition, float seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                StandInHost.Step(1f / 60f);
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>The arguments shutdown.exe was run with, once count calls are recorded.</summary>
        public string[] Shutdowns(int count)
        {
            string log = Path.Combine(folder, "shutdown.log");
            string[] read() => File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            Pump(() => read().Length >= count);
            Thread.Sleep(300); // 多余的调用也要记下
            return read();
        }

        public void Dispose()
        {
            CommonModel.getInstance().ReadSerialPortConfig().ChargePort = 0;
            try { process.StandardInput.Close(); process.Kill(true); } catch { }
            process.Dispose();
        }
    }
}
