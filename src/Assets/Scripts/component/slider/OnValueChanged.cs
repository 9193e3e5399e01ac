using common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace component
{
	/// <summary>
	/// 当值发送改变时的调度函数
	/// </summary>
	public delegate void OnValueChanged(float value);
}
