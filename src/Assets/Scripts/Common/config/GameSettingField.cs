using UnityEngine;

namespace lo
{
	public enum GameSettingField
	{
		/// <summary>
		///自增ID 
		/// </summary>
		id = 0,
		/// <summary>
		///游戏名称 
		/// </summary>
		name = 1,
		/// <summary>
		///游戏简介 
		/// </summary>
		intro = 2,
		/// <summary>
		///游戏类型 
		/// </summary>
		type = 3,
		/// <summary>
		///状态 
		/// </summary>
		status = 4,
		/// <summary>
		///排序 
		/// </summary>
		sort = 5,
		/// <summary>
		///待机视频 
		/// </summary>
		idleVideo = 6,
		/// <summary>
		///悬浮窗屏蔽 
		/// </summary>
		overlayDisable = 7,
		/// <summary>
		///是否推荐 
		/// </summary>
		recomment = 8,
		/// <summary>
		///双人标识 
		/// </summary>
		doubleplayer = 9,
		/// <summary>
		///新游 
		/// </summary>
		isNewGame = 10,
		/// <summary>
		///游戏时间 
		/// </summary>
		time = 11,
		/// <summary>
		///程序名称 
		/// </summary>
		exe = 12,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		LT = 13,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		RT = 14,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		LS = 15,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		R = 16,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		LB = 17,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		RB = 18,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		Y = 19,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		B = 20,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		A = 21,
		/// <summary>
		///需要发送的按键 
		/// </summary>
		X = 22,
		/// <summary>
		///按键描述 
		/// </summary>
		KeyDesc = 23,
		/// <summary>
		///游戏启动命令行参数 
		/// </summary>
		appData = 24,
		/// <summary>
		///游戏数据参数 
		/// </summary>
		gameData = 25
	 }
}
