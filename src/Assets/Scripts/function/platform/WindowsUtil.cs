/*
 * Windows version of the platform utility: every capability flag reports false, and each feature
 * call either shows the same TipView notice (with 2f) or does nothing.
 */
using common;
using UnityEngine;


/// <summary>
/// window平台使用功能
/// </summary>
public class WindowsUtil : IPlatformUtil
{

	/// <summary>
	/// Always false here, so callers checking it can skip phone calling.
	/// </summary>
	public bool callPhoneEnable
	{
		get { return false; }
	}

	public bool callQQEnable
	{
		get { return false; }
	}

	public bool callWebchatEnable
	{
		get { return false; }
	}

	public void callAlipay()
	{
		TipView.open("功能未开启",2f);
	}

	public void callPhone(string phone)
	{
		TipView.open("功能未开启", 2f);
	}

	public void callQQ(string qq)
	{
		TipView.open("功能未开启", 2f);
	}

	public void callWebchat(string acount)
	{
		TipView.open("功能未开启", 2f);
	}

	public bool setClipboardEnable
	{
		get { return false; }
	}

	public bool setVibratorEnable
	{
		get { return false; }
	}

    public bool setWakelockEnable
    {
        get { return false; }
    }

    /// <summary>
    /// Does nothing and shows no notice, unlike the other feature calls.
    /// </summary>
    public void setVibrator()
	{
	}

	/// <summary>
	/// The wake argument is ignored.
	/// </summary>
	public void setWakelock(bool wake) {
    }

    public void watchVideo(string vid) { TipView.open("功能未开启", 2f); }

	public void setClipboard(string text)
	{
		TipView.open("功能未开启", 2f);
	}
}
