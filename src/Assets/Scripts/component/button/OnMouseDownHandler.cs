using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace component
{
    /// <summary>
    /// 鼠标连续点击Button后触发的调度函数
    /// </summary>
    public delegate void OnMouseDownHandler(RepeatButton sender);
}
