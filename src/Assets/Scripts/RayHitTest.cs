/*
 * Gathers click positions from the left mouse button and from external point feeds, and exposes at
 * most one hit per frame through the static IsHit, HitPosition, IsMouseInput and LatestHitTestTime
 * members. External data enters in one of two ways. It can arrive as a flat int array through
 * externalInput, which SinglePointDetect or MultiPointDetect turns into points, or as ready
 * Vector2 positions through TcpHitTestInput; in mode 0 and from TCP, the positions wait in a
 * static list. LateUpdate moves the head of that list into externalInputPosition and sets
 * externalInputSucc, which IsHit reads during the next frame, and it also clears IsMouseInput.
 * SetCD starts a cooldown during which IsHit reports nothing. The component also sets the
 * frame-rate target, can resize the window, and quits on Escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net.NetworkInformation;
/*
 *
 * 统一处理外部射线、投影仪、大屏的点击
 *
 */
public class RayHitTest : MonoBehaviour
{
    /// <summary>
    /// Set to the most recently awakened component; the hit state below is static, so callers read
    /// it without this reference.
    /// </summary>
    public static RayHitTest Instance;

    private bool needUpdate = true;

    /// <summary>
    /// Target resolution: external points are scaled into this size, and the window coroutine
    /// resizes the window to it.
    /// </summary>
    public static int Width = 1024;
    public static int Height = 768;

    private float AwakeTime;

    protected void Awake()
    {
        Instance = this;
        // externalInput drops input for one second after this time. OnApplicationPause resets it,
        // so the same grace period follows a pause or resume.
        AwakeTime = Time.time;
        IsMouseInput = false;
        externalInputSucc = false;
        needUpdate = true;

        androidCameraFrameStart = 0;
        androidHitTestStart = 0;

        Input.multiTouchEnabled = true;
        Application.targetFrameRate = 45;
    }

    protected void Start()
    {
    }

    private static bool WindowStyleSetted = false;
    private void InitScreenSize()
    {
        // The -popupwindow command-line argument counts as the window already being styled, so the
        // resize coroutine is skipped.
        if (!WindowStyleSetted
            && System.Array.IndexOf(Environment.GetCommandLineArgs(), "-popupwindow") > -1)
        {
            WindowStyleSetted = true;
        }

        if (!WindowStyleSetted)
        {
            StartCoroutine(SetWindowStyle());
        }
    }
    /// <summary>
    /// Resizes three times, about 0.5, 1.5 and 3.5 seconds after starting; only the first call
    /// passes true, so ScreenHelper.SetRegResolution also runs. WindowStyleSetted is set first so
    /// that a second InitScreenSize call starts no other run.
    /// </summary>
    private IEnumerator SetWindowStyle()
    {
        WindowStyleSetted = true;
        yield return new WaitForSeconds(0.5f);
        SetWindowSize(true);
        yield return new WaitForSeconds(1);

        SetWindowSize();
        yield return new WaitForSeconds(2);

        SetWindowSize();
    }
    private void SetWindowSize(bool updateReg = false)
    {
        var width = Width;
        var height = Height;
        if (updateReg)
        {
            ScreenHelper.SetRegResolution(width, height);
        }
        ScreenHelper.SetWindowSize(width, height);
    }

    /// <summary>
    /// Runs after every Update, so a position moved here from the queue is what IsHit reports
    /// during the next frame, and it is replaced or cleared at the end of that frame. The queue
    /// drains one position per frame, so three queued points give three consecutive frames of hits.
    /// </summary>
    protected void LateUpdate()
    {
        if (externalMultiInputPositons.Count > 0)
        {
            externalInputSucc = true;
            externalInputPosition = externalMultiInputPositons[0];
            externalMultiInputPositons.RemoveAt(0);
        }
        else
        {
            externalInputSucc = false;
        }
        // IsMouseInput stays true only for the rest of the frame in which IsHit saw the mouse
        // button.
        IsMouseInput = false;
        needUpdate = true;
    }

    protected void OnDisable()
    {
        IsMouseInput = false;
        externalInputSucc = false;
        needUpdate = true;
    }

    private readonly float posThreshold = 35;
    private readonly float posThresholdDuration = 0.35f;
    private float externalInputGetTime = 0;

    // 外部输入的点击位置
    private static Vector3 externalInputPosition = new Vector3();
    private static List<Vector2> externalMultiInputPositons = new List<Vector2>();

    private int externalInputWidth = 0;
    private int externalInputHeight = 0;

    // external input mode, 0: multi touch, 1: mouse like
    private int externalInputMode = 0;

    // 当前帧中收到的input数量
    private int inputTimesPerframe = 0;

    private int androidHitTestStart = 0;
    private int androidCameraFrameStart = 0;

    private string msg = "";
    private string hitTestMsg = "";

    public Text msgText;
    private float timeline = 0;
    private float unityUpdateTimes = 0;
    private float totalInputTimes = 0;
    private float totalInput = 0;
    private int times = 0;

    private void PullHitTestResult()
    {
        if (needUpdate)
        {
            needUpdate = false;
            return;
        }
    }

    /// <summary>
    /// Rescales the flat x,y array in place from the external source's size to Width x Height. Even
    /// indices are x; odd indices are y and are flipped as 1 − y/height, so a source y of 0 maps to
    /// Height. For example, with a source width of 2048, x 1024 becomes floor(1024 / 2048 × 1024) =
    /// 512.
    /// </summary>
    private void TransformDetectPointToScreenPoint(int[] points)
    {
        if (points == null || points.Length == 0)
        {
            return;
        }

        for (int i = 0; i < points.Length; i++)
        {
            if (i % 2 == 0)
            {
                points[i] = Mathf.FloorToInt((((float)points[i]) / externalInputWidth) * Width);
            }
            else
            {
                points[i] = Mathf.FloorToInt((1 - (((float)points[i]) / externalInputHeight)) * Height);
            }
        }
    }

    /// <summary>
    /// Parses a comma-separated list with the same even-x, odd-y scaling as
    /// TransformDetectPointToScreenPoint. Null or empty input gives null, and a non-numeric entry
    /// makes float.Parse throw.
    /// </summary>
    private int[] PointStrToIntArr(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return null;
        }

        string[] dataArr = str.Split(',');
        int[] points = new int[dataArr.Length];
        for (int i = 0; i < dataArr.Length; i++)
        {
            if (i % 2 == 0)
            {
                points[i] = Mathf.FloorToInt(((float.Parse(dataArr[i])) / externalInputWidth) * Width);
            }
            else
            {
                points[i] = Mathf.FloorToInt((1 - ((float.Parse(dataArr[i])) / externalInputHeight)) * Height);
            }
        }
        return points;
    }

    protected void OnApplicationPause(bool pause)
    {
        AwakeTime = Time.time;
    }
    
    /// <summary>
    /// Cooldown shared by every caller: while Time.time − cdGetTime is below cdDuration, IsHit
    /// reports no hit. A cdGetTime of 0 means no cooldown, and the getters reset it to 0 once the
    /// time has passed.
    /// </summary>
    static float cdDuration = 0;
    static float cdGetTime = 0;
    static public void SetCD(float duration)
    {
        cdDuration = duration;
        cdGetTime = Time.time;
    }

    static public bool IsCDing
    {
        get
        {
            if (cdGetTime>0)
            {
                if (Time.time - cdGetTime<cdDuration)
                {
                    return true;
                }
                else
                {
                    cdGetTime = 0;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Reading this has side effects: it updates HitPosition and LatestHitTestTime, and sets
    /// IsMouseInput when the left button is held. The mouse wins over external input in the same
    /// frame, and both are ignored during a cooldown; for example, after SetCD(1) at t=5, IsHit is
    /// false until t=6.
    /// </summary>
    static public bool IsHit
    {
        get
        {
            if (cdGetTime>0)
            {
                if (Time.time - cdGetTime<cdDuration)
                {
                    return false;
                }
                else
                {
                    cdGetTime = 0;
                }
            }

            if (Input.GetMouseButton(0))
            {
                HitPosition = Input.mousePosition;
                IsMouseInput = true;
                LatestHitTestTime = Time.time;
                return true;
            }
            else if (externalInputSucc)
            {
                HitPosition = RayHitTest.externalInputPosition;
                LatestHitTestTime = Time.time;
                return true;
            }
            return false;
        }
    }

    static public bool IsMouseInput
    {
        get;
        private set;
    }

    static public Vector3 HitPosition
    {
        get;
        private set;
    }

    static public float LatestHitTestTime
    {
        get;
        set;
    }

    /// <summary>
    /// Reads the array as groups of 8 ints, of which indices 0,1 and 4,5 are used as two x,y pairs.
    /// Mode 0, the default, queues every group; mode 1 uses only the first group and publishes it
    /// at once.
    /// </summary>
    public void externalInput(int[] points)
    {
        if (Time.time - AwakeTime < 1)
        {
            return;
        }

        if (points == null || points.Length == 0)
        {
            return;
        }
        
        inputTimesPerframe++;
        
        if (externalInputMode == 1)
        {
            SinglePointDetect(points);
        }
        else
        {
            MultiPointDetect(points);
        }
    }

    /// <summary>
    /// Takes the midpoint of the pairs at indices 0,1 and 4,5 and marks it as a hit without using
    /// the queue; for (100, 200) and (140, 260), the point is (120, 230). At least 6 values are
    /// needed, and LateUpdate clears the hit at the end of the frame when the queue is empty.
    /// </summary>
    private void SinglePointDetect(int[] points)
    {
        int x = (points[0] + points[4]) / 2;
        int y = (points[1] + points[5]) / 2;
        externalInputGetTime = Time.time;

        externalInputPosition.x = x;
        externalInputPosition.y = y;
        externalInputSucc = true;
    }

    private static readonly int INPUT_POINT_LENGTH = 8;
    private static bool externalInputSucc = false;
    /// <summary>
    /// Appends one midpoint per full group of 8 ints and ignores a trailing partial group, so 16 or
    /// 20 ints both give two positions. If more than 10 positions are still waiting, the backlog is
    /// dropped first.
    /// </summary>
    private void MultiPointDetect( int[] points)
    {
        int x = 0, y = 0;
        if (externalMultiInputPositons.Count>10)
        {
            externalMultiInputPositons.Clear();
        }

        for (int i = 0; i + INPUT_POINT_LENGTH <= points.Length; )
        {
            x = (points[i] + points[i + 4]) / 2;
            y = (points[i + 1] + points[i + 5]) / 2;
            i += INPUT_POINT_LENGTH;

            externalMultiInputPositons.Add(new Vector2(x,y));
        }
    }

    private bool isExistClosedPosition(int x,int y)
    {
        if (externalMultiInputPositons.Count > 0)
        {
            for (int i = 0, length = externalMultiInputPositons.Count; i < length; i++)
            {
                Vector2 pos = externalMultiInputPositons[i];
                if (Mathf.Abs(pos.x - x)<=posThreshold &&  Mathf.Abs(pos.y - y) <= posThreshold)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    private void Update()
    {
        // Escape quits through CommonModel at any time.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CommonModel.getInstance().GameQuit();
        }
    }

    /// <summary>
    /// Replaces anything still queued with positions that are used as given, without rescaling;
    /// LateUpdate then hands them out one per frame.
    /// </summary>
    public void TcpHitTestInput(List<Vector2> points)
    {
        if ( externalMultiInputPositons.Count>0 )
        {
            externalMultiInputPositons.Clear();
        }
        externalMultiInputPositons.AddRange(points);
    }
}
