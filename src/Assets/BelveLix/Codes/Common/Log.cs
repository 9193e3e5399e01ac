/*
 * Component that publishes itself as the shared Log instance on Awake, then writes timestamped
 * debug messages, starting with the current version.
 */
using System ;
using UnityEngine ;

/// <summary>
/// 日志:
/// 1.将Log挂载到一个固定的GameObject上
/// 2.调用Log.Instance.Info(string msg)
/// </summary>
public class Log : MonoBehaviour {

	public static Log Instance {
		get;private set;
	}

	protected void Awake(){
		Instance = this;
	}

	void Start ()
	{
		Info("版本v"+UpdateUtil.CurrentVersion);
	}

	public void Info(string msg){
        // A message logged at 14:05:09 prints as "[14:05:09]" followed directly by the text, using
        // the local 24-hour clock.
        Debug.Log(string.Format("[{0}]",DateTime.Now.ToString("HH:mm:ss")) + msg);
	}
}
