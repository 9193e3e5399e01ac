namespace lo
{
	/// <summary>
	/// 游戏设置(localdata.bytes 的 lo.GameSetting 表)
	/// LocalDataUtil 按字段声明顺序逐个读取,顺序必须与 GameSettingField 一致,
	/// 也不要在这里加其他公共字段(包括静态字段和常量)
	/// </summary>
	public class GameSetting
	{
		/// <summary>
		///自增ID 
		/// </summary>
		public int id;
		/// <summary>
		///游戏名称 
		/// </summary>
		public string name;
		/// <summary>
		///游戏简介 
		/// </summary>
		public string intro;
		/// <summary>
		///游戏类型(GameType,0 为推荐页,不作为游戏类型) 
		/// </summary>
		public int type;
		/// <summary>
		///状态 
		/// </summary>
		public GameStatus status;
		/// <summary>
		///排序 
		/// </summary>
		public int sort;
		/// <summary>
		///待机视频 
		/// </summary>
		public bool idleVideo;
		/// <summary>
		///悬浮窗屏蔽 
		/// </summary>
		public bool overlayDisable;
		/// <summary>
		///是否推荐 
		/// </summary>
		public bool recomment;
		/// <summary>
		///双人标识 
		/// </summary>
		public bool doubleplayer;
		/// <summary>
		///新游 
		/// </summary>
		public bool isNewGame;
		/// <summary>
		///游戏时间(秒) 
		/// </summary>
		public int time;
		/// <summary>
		///程序名称 
		/// </summary>
		public string exe;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string LT;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string RT;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string LS;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string R;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string LB;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string RB;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string Y;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string B;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string A;
		/// <summary>
		///需要发送的按键 
		/// </summary>
		public string X;
		/// <summary>
		///按键描述 
		/// </summary>
		public string KeyDesc;
		/// <summary>
		///游戏启动命令行参数 
		/// </summary>
		public string appData;
		/// <summary>
		///游戏数据参数 
		/// </summary>
		public string gameData;
	}

	/// <summary>
	/// 设备设置(localdata.bytes 的 lo.DeviceSetting 表),字段顺序同 DeviceSettingField
	/// </summary>
	public class DeviceSetting
	{
		/// <summary>
		///默认自增id 
		/// </summary>
		public string id;
	}
}
