/*
 * Bridges IPlatformUtil calls to Java methods on the current Android activity through Unity's JNI
 * wrappers. Each action opens the UnityPlayer class, reads its static currentActivity object and
 * invokes a Java method by name, disposing the class handle when the using block ends. Boolean
 * results decide whether a short failure tip appears, and a thrown exception counts as failure.
 * All Enable properties report true, so the Java side decides whether an action can run.
 */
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
		bool success = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
		{
			// The activity is looked up on every call, not cached, so each action reaches
			// whichever activity is current.
			AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
			try {
				// The Java method must return a boolean; if the call throws, the exception is
				// swallowed and success stays false, which shows the tip below.
				success = activity.Call<bool>("callPhone", new object[] { phone });
			}catch(System.Exception ex) {
			}
			
		}
		if (!success)
		{
			TipView.open("拨打电话失败", 2f);
		}
	}

	public void callQQ(string qq)
	{
		bool success = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
		{
			AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
			try {
				success = activity.Call<bool>("callQQ", new object[] { qq });
			}catch(System.Exception ex) {
			}
			
		}
		if (!success)
		{
			TipView.open("打开QQ失败", 2f);
		}
	}

	public void callWebchat(string acount)
	{
		bool success = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
		{
			AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
			try {
				success = activity.Call<bool>("callWebchat", new object[] { acount });
			}catch(System.Exception ex) {
			}
			
		}
		if (!success)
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
		bool success = false;
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
		{
			AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
			try
			{
				// Here an exception shows its own message as the tip and returns, so neither the
				// copied nor the failed tip appears.
				success = activity.Call<bool>("setClipboard", new object[] { text });
			}
			catch (Exception e)
			{
				TipView.open(e.Message,2);
				return;
			}
		}
		
		// True shows a confirmation tip and false a copy-failure tip, each for two seconds.
		if (success)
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
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
		{
			AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
			try
			{
				// No result is read and errors are ignored, so a failing Java call goes unnoticed.
				activity.Call("setVibrator");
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
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
        {
            AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
            try
            {
                // The flag goes to the Java method named wakeLock, and both true and false are
                // forwarded unchanged.
                activity.Call("wakeLock", wake);
            }
            catch (Exception ex)
            {
            }
        }
    }

    public void callAlipay()
    {
        bool success = false;
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
        {
            AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
            try
            {
                // Uses the generic callApp Java method with a package name; a false result or an
                // exception shows the generic open-failure tip.
                success = activity.Call<bool>("callApp", new object[] { "com.eg.android.AlipayGphone" });
            }
            catch (Exception ex)
            {
            }
           
        }
        if (!success)
        {
            TipView.open("打开失败", 2f);
        }
    }

    public void locate()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(className))
        {
            AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>(objectName);
            try
            {
                // Unlike the other void calls, a failure here shows the exception message as a
                // two-second tip.
                activity.Call("locate");
            }
            catch (Exception ex)
            {
                TipView.open(ex.Message,2);
            }
        }
    }

}
