using System.Collections.Generic;
using UnityEngine;

/// <summary>外部点击输入(摄像头等检测设备)送来的屏幕坐标</summary>
public delegate void HitTestInputCall(List<Vector2> points);
/// <summary>外部点击输入的状态消息</summary>
public delegate void HitTestMsgCall(string msg);

/// <summary>
/// 外部点击输入源:打开后把检测到的点换成屏幕坐标交给OnHitTestInput
/// </summary>
public interface IHitTestInput
{
    HitTestInputCall OnHitTestInput { get; set; }
    HitTestMsgCall OnHitTestMsg { get; set; }
    bool ShowDebug { get; set; }
    string HitTestDebugMsg { get; set; }
    void Open();
    void Close();
}
