using UnityEngine;

namespace lo
{
	/// <summary>
	/// 设备设置字段
	/// </summary>
	public enum DeviceSettingField
	{
		/// <summary>
		///默认自增id 
		/// </summary>
		id = 0
	 }
}
