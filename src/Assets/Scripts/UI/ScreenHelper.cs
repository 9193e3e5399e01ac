using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// 窗口操作（user32.dll）：游戏大厅窗口的显示、隐藏、置顶、激活，鼠标位置，系统音量，窗口大小
/// </summary>
public static class ScreenHelper {
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_SHOWWINDOW = 0x0040;

    private const byte VK_VOLUME_DOWN = 0xAE;
    private const byte VK_VOLUME_UP = 0xAF;
    private const uint KEYEVENTF_KEYUP = 0x0002;

    /// <summary>
    /// Unity播放器保存分辨率的注册表项：HKEY_CURRENT_USER\Software\公司名\产品名
    /// </summary>
    private const string CompanyName = "DefaultCompany";
    private const string RegWidthName = "Screenmanager Resolution Width_h182942802";
    private const string RegHeightName = "Screenmanager Resolution Height_h2627697771";

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT {
        public int X;
        public int Y;
    }

    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    public static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr SetActiveWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern IntPtr SetFocus(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int X, int Y);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

    private static POINT CursorPosition;

    /// <summary>
    /// 游戏大厅窗口句柄：本进程标题为产品名的窗口，找不到时用当前活动窗口
    /// </summary>
    private static IntPtr Window {
        get {
            IntPtr window = GetProcessWindow(Application.productName);
            return window != IntPtr.Zero ? window : GetActiveWindow();
        }
    }

    /// <summary>
    /// 查找本进程中指定标题的窗口
    /// </summary>
    public static IntPtr GetProcessWindow(string title) {
        uint processId = (uint)Process.GetCurrentProcess().Id;
        IntPtr found = IntPtr.Zero;
        EnumWindows((hWnd, lParam) => {
            uint windowProcessId;
            GetWindowThreadProcessId(hWnd, out windowProcessId);
            if (windowProcessId != processId) {
                return true;
            }
            StringBuilder text = new StringBuilder(256);
            GetWindowText(hWnd, text, text.Capacity);
            if (text.ToString() == title) {
                found = hWnd;
                return false;
            }
            return true;
        }, IntPtr.Zero);
        return found;
    }

    /// <summary>
    /// 窗口置顶
    /// </summary>
    public static void SetTopMost() {
        SetWindowPos(Window, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
    }

    public static void ShowWindow() {
        ShowWindow(Window, SW_SHOW);
    }

    public static void HideWindow() {
        ShowWindow(Window, SW_HIDE);
    }

    /// <summary>
    /// 激活窗口并获取键盘焦点（手柄输入需要）
    /// </summary>
    public static void FocusWindow() {
        IntPtr window = Window;
        SetForegroundWindow(window);
        SetFocus(window);
    }

    /// <summary>
    /// 记录鼠标位置，游戏退出后用SetCursorPosition恢复
    /// </summary>
    public static void GetCursorPosition() {
        GetCursorPos(out CursorPosition);
    }

    public static void SetCursorPosition() {
        SetCursorPos(CursorPosition.X, CursorPosition.Y);
    }

    public static void VolumeUp() {
        PressKey(VK_VOLUME_UP);
    }

    public static void VolumeDown() {
        PressKey(VK_VOLUME_DOWN);
    }

    private static void PressKey(byte key) {
        keybd_event(key, 0, 0, UIntPtr.Zero);
        keybd_event(key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
    }

    /// <summary>
    /// 窗口移到左上角并设置大小
    /// </summary>
    public static void SetWindowSize(int width, int height) {
        SetWindowPos(Window, IntPtr.Zero, 0, 0, width, height, SWP_NOZORDER | SWP_SHOWWINDOW);
    }

    /// <summary>
    /// 把分辨率写入Unity的注册表项，下次启动按此分辨率打开
    /// </summary>
    public static void SetRegResolution(int width, int height) {
        string regPath = Path.Combine(Path.GetTempPath(), "resolution.reg");
        try {
            File.WriteAllText(regPath,
                              "Windows Registry Editor Version 5.00\r\n\r\n" +
                              string.Format("[HKEY_CURRENT_USER\\Software\\{0}\\{1}]\r\n", CompanyName, Application.productName) +
                              string.Format("\"{0}\"=dword:{1:x8}\r\n", RegWidthName, width) +
                              string.Format("\"{0}\"=dword:{1:x8}\r\n", RegHeightName, height),
                              Encoding.Unicode);
            var start = new ProcessStartInfo {
                FileName = "regedit.exe",
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = "/s \"" + regPath + "\""
            };
            Process.Start(start).Dispose();
        } catch (Exception e) {
            Debug.LogError("写入分辨率注册表失败:" + e.Message);
        }
    }
}
