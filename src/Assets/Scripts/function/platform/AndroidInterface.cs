using UnityEngine;

/// <summary>
/// 安卓原生调用,其他平台只打印日志
/// </summary>
public class AndroidInterface
{
    public static void ShowTip(string msg)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    activity.Call("showTip", msg);
                }
            }
            return;
        }
        Debug.Log(msg);
    }

    public static void Quit()
    {
        Debug.Log("Quit");
        Application.Quit();
    }
}
