/*
 * Receives detected points from a shared TCP camera-detection connection, maps them into the
 * screen's configured scan rectangle and hands them on through OnHitTestInput. Open reads the
 * screen size, subscribes to the connection's events and connects. A successful connect triggers
 * login, and a login triggers sending the resolution. After that, each hit message runs through
 * OnHitTest into DeviceDetectInput. Failed connects schedule a timed retry that closes and
 * reconnects, and status text is forwarded through OnHitTestMsg.
 */
using System.Collections.Generic;
using UnityEngine;

public class TcpCameraHitTestInput : IHitTestInput
{
    private int screenWidth;
    private int screenHeight;
    private DetectAreaConfig config = new DetectAreaConfig();

    private bool inited = false;
    /// <summary>
    /// Counts failed retries since the last successful connect; retries stop once it reaches 100.
    /// </summary>
    private int reconnectTimes = 0;
    /// <summary>
    /// Id of the pending retry countdown, or 0 when none is scheduled.
    /// </summary>
    private int reconnectTimeId = 0;
    public HitTestInputCall OnHitTestInput { get; set; }
    public HitTestMsgCall OnHitTestMsg { get; set; }
    public bool ShowDebug { get; set; }
    public string HitTestDebugMsg { get; set; }

    public void Open()
    {
        // The screen size is captured once here, so later hits are scaled to the size at Open
        // time.
        screenWidth = RayHitTest.Width;
        screenHeight = RayHitTest.Height;

        HitTestDebugMsg = "";

        TcpHitTestConnection.getInstance().socketConnectedHandler += new common.SocketConnectHandler(OnConnect);
        TcpHitTestConnection.getInstance().socketExceptionHandler += new common.SocketExceptionHandler(OnException);
        TcpHitTestConnection.getInstance().onHitTest += new TcpHitTestConnection.TcpHitTestCall(OnHitTest);
        TcpHitTestConnection.getInstance().onLogin += new TcpHitTestConnection.TcpLogin(OnLogin);
        TcpHitTestConnection.getInstance().onMsgCall += new HitTestMsgCall(OnHitMsg);

        string ip = config.ip;
        if (string.IsNullOrEmpty(ip))
        {
            // An empty configured ip falls back to the loopback address.
            ip = "127.0.0.1";
        }
        // The port is always forced to 6666, whatever the config held.
        config.port = 6666;
       
        TcpHitTestConnection.getInstance().connect(ip, config.port);
        OnHitTestMsg?.Invoke(string.Format("尝试连接摄像头检测,ip:{0},port:{1}", ip, config.port));
    }


    private void OnHitMsg(string msg)
    {
        OnHitTestMsg?.Invoke(msg);
    }
    private void OnLogin()
    {
        OnHitTestMsg?.Invoke("登录成功,设置分辨率.");
        // The resolution can only be sent after login succeeds, which is why it waits for this
        // callback.
        TcpHitTestConnection.getInstance().SetResolutionTos(screenWidth, screenHeight);
    }

    private void OnHitTest(m_hit_toc hit)
    {
        DeviceDetectInput(hit);
    }


    public void Close()
    {
        TcpHitTestConnection.getInstance().close();
    }

    private void OnConnect(bool connected)
    {
        if (connected)
        {
            reconnectTimes = 0;
            if (!inited)
            {
                inited = true;
            }
            OnHitTestMsg?.Invoke("连接成功,进行登录admin...");

            TcpHitTestConnection.getInstance().LoginTos("admin", "<password>");
            return;
        }

        // After 100 failed retries no further countdown is scheduled.
        if (reconnectTimes >= 100)
        {
            return;
        }

        // The zero check prevents a second timer from stacking while one is pending. The delay
        // value reconnectTimes % 5 + 2 cycles through 2, 3, 4, 5, 6.
        if (reconnectTimeId == 0)
            reconnectTimeId = common.TimerUtils.getInstance().setCountdown(reconnectTimes % 5 + 2f, new common.CountdownOverHandler(autoReconnect), null, 1f, 1);
    }

    private void autoReconnect()
    {
        // The id is cleared first so that a failure reported by this reconnect can schedule the
        // next countdown.
        reconnectTimeId = 0;

        if (!TcpHitTestConnection.getInstance().connected)
        {
            reconnectTimes++;

            TcpHitTestConnection.getInstance().close();
            string msg = string.Format("尝试第{0}次连接...ip:{1},port:{2}", reconnectTimes, TcpHitTestConnection.getInstance().ip, TcpHitTestConnection.getInstance().port);
            Debug.Log(msg);
            OnHitTestMsg?.Invoke(msg);
            TcpHitTestConnection.getInstance().reconnect();
        }
    }

    private void OnException(System.Exception ex)
    {
        Debug.Log("Socket Exception：" + ex.StackTrace);
    }


    List<Vector2> DetectPoints = new List<Vector2>();
    //设备位置判别
    private void DeviceDetectInput(m_hit_toc hit)
    {
        if (hit == null || hit.points == null || hit.points.Length == 0)
        {
            return;
        }

        float area_left, area_bottom,area_width, area_height;

        if (ShowDebug)
        {
            string msg = string.Format("{0}号摄像头\n", hit.camera + 1 );
            foreach(p_point pp in hit.points)
            {
                msg += string.Format("{0}*{1}\n", pp.x, pp.y);
            }
           
            HitTestDebugMsg =msg;
        }

        area_left = screenWidth * config.scan_rect_left;
        area_bottom = screenHeight  * (1- config.scan_rect_bottom);

        area_width = screenWidth * (config.scan_rect_right - config.scan_rect_left);
        area_height = screenHeight * (config.scan_rect_bottom - config.scan_rect_top);

        // This single list is reused for every hit, so receivers of OnHitTestInput see it cleared
        // on the next message.
        if (DetectPoints.Count > 0)
        {
            DetectPoints.Clear();
        }
        foreach (p_point p in hit.points)
        {
            // Points outside 0..screenWidth by 0..screenHeight are dropped.
            if (p.x < 0 || p.x > screenWidth || p.y < 0 || p.y > screenHeight)
            {
                continue;
            }
            Vector2 v = new Vector2(p.x, p.y);
            // The point is scaled into the scan area. For example, with width 1920, left 0.1 and
            // right 0.9, area_left is 192 and area_width is 1536, so x 960 maps to 768 + 192 =
            // 960, plus the offset.
            v.x = Mathf.FloorToInt((v.x / screenWidth) * area_width) + area_left + config.screen_offset_x;
            // The y value is flipped, because 1 - y/height inverts the vertical axis before it is
            // scaled into the area above area_bottom.
            v.y = Mathf.FloorToInt((1 - (v.y / screenHeight)) * area_height) + area_bottom + config.screen_offset_y; ;

            DetectPoints.Add(v);
        }
        if (DetectPoints.Count> 0 )
        {
            OnHitTestInput?.Invoke(DetectPoints);
        }
      

    }

}
