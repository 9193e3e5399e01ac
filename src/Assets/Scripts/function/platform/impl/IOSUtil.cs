/*
 * Implements IPlatformUtil on iOS by passing each request straight to native functions linked into
 * the app through DllImport("__Internal"), with no result checking or user tips. Every Enable
 * property returns true. Wake-lock handling stays in managed code through Unity's
 * Screen.sleepTimeout.
 */
using common;
using UnityEngine;
using System.Runtime.InteropServices;

public class IOSUtil : IPlatformUtil
{

	/// <summary>
	/// __Internal binds these to symbols statically linked into the iOS player, so calling them on
	/// other platforms fails at runtime.
	/// </summary>
	[DllImport("__Internal")]
	private static extern void _callPhone(string phone);
	[DllImport("__Internal")]
	private static extern void _callQQ(string qq);
	[DllImport("__Internal")]
	private static extern void _callWeChat(string text);
	[DllImport("__Internal")]
	private static extern void _copyTextToClipboard(string text);
	[DllImport("__Internal")]
	private static extern void _setVibrator();

	private static IOSUtil instance;

	public static IOSUtil getInstance()
	{
		
		if (IOSUtil.instance == null)
		{
			IOSUtil.instance = new IOSUtil();
		}
		return IOSUtil.instance;
	}

	public void callPhone(string phone)
	{
		_callPhone(phone);
	}

	public void callQQ(string qq)
	{
		_callQQ(qq);
	}


	public void callWebchat(string account)
	{
		_callWeChat(account);
	}

	public bool callPhoneEnable
	{
		get { return true; }
	}

	public bool callQQEnable
	{
		get { return true; }
	}

	public bool callWebchatEnable
	{
		get { return true; }
	}

	public void setClipboard(string text)
	{
		_copyTextToClipboard(text);
	}

	public bool setClipboardEnable
	{
		get { return true; }
	}

	public void setVibrator()
	{
		_setVibrator();
	}

	public bool setVibratorEnable
	{
		get { return true; }
	}

    public bool setWakelockEnable
    {
        get { return true; }
    }

    public void setWakelock(bool wake) {
        // True keeps the screen on indefinitely; false hands the timeout back to the device's own
        // setting.
        if (wake) {
            UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
        }
        else {
            UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;
        }
    }

    public void callAlipay()
    {

    }

    public void watchVideo(string vid) {
        TipView.open("功能未开启", 2f);
    }

}
