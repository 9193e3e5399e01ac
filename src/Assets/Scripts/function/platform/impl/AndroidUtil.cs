using common;
using System;
using UnityEngine;


/// <summary>
/// 安卓平台工具类
/// </summary>
public class AndroidUtil : IPlatformUtil  {

	private static AndroidUtil instance;

	private const string className = "com.unity3d.player.UnityPlayer";
	private const string objectName = "currentActivity";

	public static AndroidUtil getInstance()
	{
		if (AndroidUtil.instance == null)
		{
			AndroidUtil.instance = new AndroidUtil();
		}
		return AndroidUtil.instance;
	}

	public void callPhone(string phone)
	{
		bool flag = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			try {
				flag = @static.Call<bool>("callPhone", new object[] { phone });
			}catch(System.Exception ex) {
			}
			
		}
		if (!flag)
		{
			TipView.open("拨打电话失败", 2f);
		}
	}

	public void callQQ(string qq)
	{
		bool flag = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			try {
				flag = @static.Call<bool>("callQQ", new object[] { qq });
			}catch(System.Exception ex) {
			}
			
		}
		if (!flag)
		{
			TipView.open("打开QQ失败", 2f);
		}
	}

	public void callWebchat(string acount)
	{
		bool flag = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			try {
				flag = @static.Call<bool>("callWebchat", new object[] { acount });
			}catch(System.Exception ex) {
			}
			
		}
		if (!flag)
		{
			TipView.open("打开微信失败", 2f);
		}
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
		bool flag = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			try
			{
				flag = @static.Call<bool>("setClipboard", new object[] { text });
			}
			catch (Exception e)
			{
				TipView.open(e.Message,2);
				return;
			}
		}
		
		if (flag)
		{
			TipView.open("已复制", 2f);
		}
		else
		{
			TipView.open("复制失败", 2f);
		}
	}

	public bool setClipboardEnable
	{
		get { return true; }
	}

	public void setVibrator()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			try
			{
				@static.Call("setVibrator");
			}
			catch (Exception ex)
			{
			}
		}
	}

	public bool setVibratorEnable
	{
		get { return true; }
	}

    public bool setWakelockEnable
    {
        get { return true; }
    }

    public void setWakelock(bool wake)
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
            try
            {
                @static.Call("wakeLock", wake);
            }
            catch (Exception ex)
            {
            }
        }
    }

    public void callAlipay()
    {
        bool flag = false;
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
            try
            {
                flag = @static.Call<bool>("callApp", new object[] { "com.eg.android.AlipayGphone" });
            }
            catch (Exception ex)
            {
            }
           
        }
        if (!flag)
        {
            TipView.open("打开失败", 2f);
        }
    }

    public void locate()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject @static = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
            try
            {
                @static.Call("locate");
            }
            catch (Exception ex)
            {
                TipView.open(ex.Message,2);
            }
        }
    }

}
