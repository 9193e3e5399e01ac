/*
 * Maps error codes to text loaded by init, and shows a two-second tip naming the description, code
 * and cmd when a description exists.
 */
using System.Collections.Generic;

/**
* 错误码工具类
* */
public class ErrorCodeUtil{

	private static Dictionary<int,string> errorDesc;

	/**
	 * 错误回调
	 * */
	public static void errorCall(int cmd,int errorCode){
		if (getErrorDesc (errorCode) != "") {
			string message = "返回错误：" + getErrorDesc (errorCode) + " errorCode:" + errorCode.ToString () + " ,cmd:" + cmd.ToString ();
			TipView.open (message, 2f);
		}
	}

	public static void init(){
		errorDesc = ErrorCodeType.init ();
	}

	/**
	 * 获取错误描述
	 * */
	public static string getErrorDesc(int errorCode){
		string desc;
		// Returns empty before init or for unknown codes, so errorCall then shows nothing.
		if (errorDesc != null && errorDesc.TryGetValue (errorCode, out desc)) {
			return desc;
		}
		return "";
	}

	public ErrorCodeUtil(){
	}
}
