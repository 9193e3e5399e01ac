/*
 * Wraps one platform-specific IPlatformUtil chosen at construction from Application.platform, and
 * forwards each phone, chat, clipboard, vibration, wake-lock and payment call to it. Android and
 * iPhone players reuse the shared AndroidUtil and IOSUtil instances, and every other platform,
 * Windows player included, gets a new WindowsUtil. Each forwarder and each Enable property checks
 * the held backend for null first, so without one the property reads false and the call does
 * nothing, except callPhone.
 */
using common;
using UnityEngine;

public class PlatformUtils : IPlatformUtil
{

	/// <summary>
	/// Created on the first getInstance call and returned by every later one.
	/// </summary>
	private static PlatformUtils instance;
	private IPlatformUtil platformUtil;
	public static PlatformUtils getInstance()
	{
		if (PlatformUtils.instance == null)
		{
			PlatformUtils.instance = new PlatformUtils();
		}
		return PlatformUtils.instance;
	}

	/// <summary>
	/// Runs once per instance, so the backend stays fixed for that object's lifetime.
	/// </summary>
	public PlatformUtils()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			this.platformUtil = AndroidUtil.getInstance();
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			this.platformUtil = IOSUtil.getInstance();
		}
		else if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			this.platformUtil = new WindowsUtil();
		}
		else {
			this.platformUtil = new WindowsUtil();
		}
	}

	public void callPhone(string phone)
	{
		if (this.platformUtil != null)
		{
			this.platformUtil.callPhone(phone);
		}
		else {
			// Only callPhone reports a missing backend to the user, with a two-second tip; the
			// other forwarders return silently.
			TipView.open("不支持拨号", 2f);
		}
	}


	public void callQQ(string qq)
	{
		if (this.platformUtil != null)
		{
			this.platformUtil.callQQ(qq);
		}
	}

	public void callWebchat(string acount)
	{
		if (this.platformUtil != null)
		{
			this.platformUtil.callWebchat(acount);
		}
	}

	public bool callPhoneEnable
	{
		get
		{
			return this.platformUtil != null && this.platformUtil.callPhoneEnable;
		}
	}

	public bool callQQEnable
	{
		get
		{
			return this.platformUtil != null && this.platformUtil.callQQEnable;
		}
	}

    public bool callWebchatEnable
    {
		get
		{
			return this.platformUtil != null && this.platformUtil.callWebchatEnable;
		}
	}

    public void setClipboard(string text)
    {
        if (this.platformUtil != null)
        {
            this.platformUtil.setClipboard(text);
            return;
        }
    }

    public bool setClipboardEnable
    {
        get
        {
            return this.platformUtil != null && this.platformUtil.setClipboardEnable;
        }
    }

    public void setVibrator()
    {
        // Vibration also needs the user setting read from AudioUtils; when it is off, nothing is
        // forwarded even if the platform supports vibration.
        if (this.platformUtil != null && common.AudioUtils.getInstance().vibrator)
        {
            this.platformUtil.setVibrator();
            return;
        }
    }


    public bool setVibratorEnable
    {
        get
        {
            return this.platformUtil != null && this.platformUtil.setVibratorEnable;
        }
    }
    public bool setWakelockEnable
    {
        get
        {
            return this.platformUtil != null && this.platformUtil.setWakelockEnable;
        }
    }

    public void setWakelock(bool wake) {
        // Unlike the other forwarders, this one also checks the backend's own Enable flag before
        // calling through.
        if (this.platformUtil != null && this.platformUtil.setWakelockEnable)
        {
            this.platformUtil.setWakelock(wake);
        }
    }

    public void callAlipay()
    {
        if (this.platformUtil != null)
        {
            this.platformUtil.callAlipay();
        }
    }
}
