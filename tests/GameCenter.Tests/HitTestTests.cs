using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The stand-in detector and printer (stubs/HitDetector) as a process: commands in, event lines out.</summary>
sealed class HitDetectorProcess : IDisposable
{
    public const int PrinterPort = 19100;
    public static readonly string Folder = AppContext.BaseDirectory; // the tests reference stubs/HitDetector
    readonly Process process;
    public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

    public HitDetectorProcess()
    {
        process = Process.Start(new ProcessStartInfo(Path.Combine(Folder, "HitDetector"), "6666 " + PrinterPort)
        { RedirectStandardInput = true, RedirectStandardOutput = true });
        process.OutputDataReceived += (s, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        Assert.True(SpinWait.SpinUntil(() => Lines.Contains("listening"), 10000));
    }

    public void Tell(string command) { process.StandardInput.WriteLine(command); process.StandardInput.Flush(); }

    public int Count(string prefix) { return Lines.Count(l => l.StartsWith(prefix)); }

    public void Dispose() { process.Kill(); process.WaitForExit(); }
}

public class HitTestTests
{
    /// <summary>Runs frames at about real time, so that socket replies arrive between them.</summary>
    static bool Pump(Func<bool> condition, float seconds = 5f)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            if (condition()) return true;
            Thread.Sleep(20);
            StandInHost.Step(0.02f);
        }
        return condition();
    }

    static Vector3? NextHit()
    {
        StandInHost.Step(0.02f);
        return RayHitTest.IsHit ? RayHitTest.HitPosition : null;
    }

    [Fact]
    public void StartLogsInToTheDetectorAndItsHitsReachRayHitTest()
    {
        using var devices = new HitDetectorProcess();
        using var kiosk = new Kiosk();
        string name = StringUtils.MD5Encrypt("admin@<password>");
        Assert.True(Pump(() => devices.Count("resolution") > 0));
        Assert.Contains("login {\"name\":\"" + name + "\"}", devices.Lines);
        Assert.Contains(devices.Lines, l => l.StartsWith("resolution") && l.Contains("\"width\":1024") && l.Contains("\"height\":768"));

        devices.Tell("heartbeat");
        Assert.True(Pump(() => devices.Count("heartbeat {\"session\":\"S") > 0));

        // 检测器坐标原点在左上,屏幕坐标原点在左下;超出分辨率的点丢弃
        devices.Tell("hit 0 100,200 2000,10 300,700");
        Assert.True(Pump(() => RayHitTest.IsHit));
        Assert.Equal(new Vector3(100, 568, 0), RayHitTest.HitPosition);
        Assert.False(RayHitTest.IsMouseInput);
        Assert.Equal(new Vector3(300, 68, 0), NextHit());
        Assert.Null(NextHit());
    }

    [Fact]
    public void DetectorFaults_LargestFrameIsReadAndSilenceClosesAndReconnects()
    {
        using var devices = new HitDetectorProcess();
        using var kiosk = new Kiosk();
        Assert.True(Pump(() => devices.Count("resolution") > 0));

        devices.Tell("hit 1 10,20 pad=65535");
        Assert.True(Pump(() => RayHitTest.IsHit));
        Assert.Equal(new Vector3(10, 748, 0), RayHitTest.HitPosition);

        // 10秒没有任何数据:断开,2秒后重连并重新登录
        devices.Tell("heartbeat off");
        int logins = devices.Count("login");
        StandInHost.RunSeconds(10.5f, 0.1f);
        Assert.False(TcpHitTestConnection.getInstance().connected);
        Assert.True(Pump(() => devices.Count("login") > logins && TcpHitTestConnection.getInstance().connected, 8f));
        Assert.Empty(StandInHost.Exceptions);
    }

    [Fact]
    public void DetectorDroppedMidFrame_ReconnectReadsTheNextFrameWhole()
    {
        using var kiosk = new Kiosk();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"camera\":1,\"points\":[{\"x\":10,\"y\":20}]}");
        byte[] frame = new byte[] { 0, (byte)body.Length, 3 }.Concat(body).ToArray();
        var hits = new List<string>();
        var detector = new TcpHitTestConnection();
        detector.onHitTest = h => hits.Add(h?.points?.Length > 0 ? h.camera + ":" + h.points[0].x + "," + h.points[0].y : "-");

        detector.connect("127.0.0.1", port);
        using (TcpClient first = listener.AcceptTcpClient())
        {
            first.GetStream().Write(frame, 0, 10); // 包体收到一半时断开
        }
        Thread.Sleep(300);
        detector.close();
        detector.connect("127.0.0.1", port);
        using TcpClient second = listener.AcceptTcpClient();
        second.GetStream().Write(frame, 0, frame.Length - 5);
        Thread.Sleep(300);
        second.GetStream().Write(frame, frame.Length - 5, 5);
        Assert.True(SpinWait.SpinUntil(() => { detector.update(); return hits.Count > 0; }, 5000));
        Assert.Equal(new[] { "1:10,20" }, hits);
        detector.close();
        listener.Stop();
    }

    class QuitWatcher : ModelMessageCarer
    {
        public int quits;
        public override string[] CareMessages { get { return new[] { EventName.GAME_TEST_QUIT }; } }
        public override void UpdateData(string type) { quits++; }
    }

    [Fact]
    public void RayHitTestHandsOutOneQueuedHitAFrameThenMouseCooldownAndEscape()
    {
        using var kiosk = new Kiosk();
        StandInHost.RunSeconds(1.1f, 0.1f);
        // 每8个数一块,取第0、2个角的中点
        RayHitTest.Instance.externalInput(new[] { 0, 0, 9, 9, 20, 40, 9, 9, 100, 100, 9, 9, 200, 300, 9, 9, 7 });
        Assert.Equal(new Vector3(10, 20, 0), NextHit());
        Assert.Equal(new Vector3(150, 200, 0), NextHit());
        Assert.Null(NextHit());

        StandInHost.SetMouse(new Vector2(5, 6), true);
        StandInHost.Step(0.02f);
        Assert.True(RayHitTest.IsHit);
        Assert.True(RayHitTest.IsMouseInput);
        Assert.Equal(new Vector3(5, 6, 0), RayHitTest.HitPosition);
        Assert.Equal(Time.time, RayHitTest.LatestHitTestTime);

        RayHitTest.SetCD(1f);
        Assert.True(RayHitTest.IsCDing);
        Assert.False(RayHitTest.IsHit);
        StandInHost.RunSeconds(1.05f, 0.05f);
        Assert.False(RayHitTest.IsCDing);
        Assert.True(RayHitTest.IsHit);
        StandInHost.SetMouse(new Vector2(5, 6), false);

        QuitWatcher watcher = new GameObject("watcher").AddComponent<QuitWatcher>();
        StandInHost.PressKey(KeyCode.Escape);
        StandInHost.Step(0.03f);
        Assert.True(watcher.quits > 0);
    }

    class ButtonRaycaster : CanvasRaycaster
    {
        public static List<string> asked = new List<string>();
        public override bool DoUpdateRaycast()
        {
            GameObject hit;
            bool found = Raycast(RayHitTest.HitPosition, out hit);
            asked.Add(name + ":" + (found ? hit.name : "-"));
            return found;
        }
    }

    static ButtonRaycaster Layer(string name, int order, Vector2 size)
    {
        GameObject canvas = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.GetComponent<Canvas>().sortingOrder = order;
        GameObject image = new GameObject(name + "_img", typeof(RectTransform), typeof(Image));
        image.transform.SetParent(canvas.transform, false);
        ((RectTransform)image.transform).sizeDelta = size;
        return image.AddComponent<ButtonRaycaster>();
    }

    [Fact]
    public void CanvasRaycastSystemAsksTheTopCanvasFirstWhileHit()
    {
        using var kiosk = new Kiosk();
        ButtonRaycaster.asked.Clear();
        Layer("low", 0, new Vector2(400, 400));
        ButtonRaycaster top = Layer("top", 5, new Vector2(100, 100));
        new GameObject("system").AddComponent<CanvasRaycastSystem>().UseOnlyGamePlaying = false;
        StandInHost.Step(0.02f);
        Assert.Empty(ButtonRaycaster.asked);

        StandInHost.SetMouse(new Vector2(960, 540), true);
        StandInHost.Step(0.02f);
        Assert.Equal(new[] { "top_img:top_img" }, ButtonRaycaster.asked);

        ButtonRaycaster.asked.Clear();
        StandInHost.SetMouse(new Vector2(1100, 540), true);
        StandInHost.Step(0.02f);
        Assert.Equal(new[] { "top_img:-", "low_img:low_img" }, ButtonRaycaster.asked);

        // 忽略透明像素:全透明的图不挡住下层
        Sprite clear = KitTests.Art("kit/cloud");
        clear.texture.SetPixels32(new Color32[clear.texture.width * clear.texture.height]);
        top.GetComponent<Image>().sprite = clear;
        top.IgnoreImageTransparentPixels = true;
        ButtonRaycaster.asked.Clear();
        StandInHost.SetMouse(new Vector2(960, 540), true);
        StandInHost.Step(0.02f);
        Assert.Equal(new[] { "top_img:-", "low_img:low_img" }, ButtonRaycaster.asked);
    }


    [DllImport("wunhe_radar")] static extern int standin_detect(int index, int[] x, int[] y, int length);

    [Fact]
    public void RadarCallsBackWithDetectedPointsWhileOpen()
    {
        var got = new List<string>();
        ExternalCall.pCallbackDetectedMoving callback = p =>
        {
            int[] x = new int[p.length], y = new int[p.length];
            Marshal.Copy(p.x, x, 0, p.length);
            Marshal.Copy(p.y, y, 0, p.length);
            got.Add(p.devId + ":" + string.Join(" ", x.Zip(y, (a, b) => a + "," + b)));
        };
        Assert.Equal(0, ExternalCall.wh_kem_OpenRadarDetectMove(1, callback));
        Assert.Equal(0, ExternalCall.wh_kem_SetRadarDetectArg(1, 0, 0, 640, 0, 640, 480, 0, 480, 1024, 768));
        Assert.Equal(0, standin_detect(1, new[] { 10, 30 }, new[] { 20, 40 }, 2));
        Assert.Equal(new[] { "1:10,20 30,40" }, got);

        Assert.Equal(0, ExternalCall.wh_kem_CloseRadarDetectMove(1));
        Assert.Equal(-1, standin_detect(1, new[] { 1 }, new[] { 1 }, 1));
        Assert.Single(got);
        Assert.Equal(0, ExternalCall.wh_kem_OpenIrCamDetectMove(0, callback));
        Assert.Equal(0, ExternalCall.wh_kem_CloseIrCamDetectMove(0));
        GC.KeepAlive(callback);
    }

    [Fact]
    public void PrinterGetsEscPosBytesAndReportsItsStatus()
    {
        using var devices = new HitDetectorProcess();
        var printer = new PrinterSocketConnection();
        int connects = 0;
        var status = new List<int>();
        printer.onConnecting = () => connects++;
        printer.onReceive = (sender, cmd) => { Assert.Same(printer, sender); status.Add(cmd); };
        printer.connect("127.0.0.1", HitDetectorProcess.PrinterPort);
        Assert.True(SpinWait.SpinUntil(() => { printer.update(); return connects == 1; }, 5000));

        PrinterCommand cmds = PrinterCommand.getInstance();
        printer.send(cmds.commandInit);
        printer.send(cmds.getCommnadPrinterLeading(30));
        printer.send(cmds.getCommnadSize(2));
        printer.print("小票");
        printer.send(cmds.getCommandPrintAndWrap(3));
        printer.send(cmds.getCommnadCutMode(0));
        printer.send(cmds.getCommnadPrinterStatus(1));
        Assert.True(SpinWait.SpinUntil(() => { printer.update(); return status.Count == 1; }, 5000));
        Assert.Equal(0x12, status[0]);
        string sent = string.Concat(devices.Lines.Where(l => l.StartsWith("printer ")).Select(l => l.Substring(8)));
        Assert.Equal("1B40" + "1B331E" + "1D2111" + "D0A1C6B1" + "0D" + "1B6403" + "1D5600" + "100401", sent);
        printer.close();
    }

    [Fact]
    public void PrinterClosingTheConnectionLetsConnectReachItAgain()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var printer = new PrinterSocketConnection();
        int connects = 0;
        printer.onConnecting = () => connects++;
        printer.connect("127.0.0.1", port);
        listener.AcceptTcpClient().Close(); // 打印机关机:正常关闭连接
        Assert.True(SpinWait.SpinUntil(() => { printer.update(); return connects == 1 && !printer.connected; }, 5000));

        printer.connect("127.0.0.1", port);
        using TcpClient again = listener.AcceptTcpClient();
        Assert.True(SpinWait.SpinUntil(() => { printer.update(); return connects == 2 && printer.connected; }, 5000));
        printer.close();
        listener.Stop();
    }
}
