/// <summary>
/// 各平台(Android、iOS、Windows)提供的功能
/// </summary>
public interface IPlatformUtil
{
	void callPhone(string phone);
	void callQQ(string qq);
	void callWebchat(string acount);
	bool callPhoneEnable { get; }
	bool callQQEnable { get; }
	bool callWebchatEnable { get; }
	void setClipboard(string text);
	bool setClipboardEnable { get; }
	void setVibrator();
	bool setVibratorEnable { get; }
	void setWakelock(bool wake);
	bool setWakelockEnable { get; }
	void callAlipay();
}
