using UnityEngine;

namespace component
{
    /// <summary>
    /// 数值步进控件(DateChooser的年份选择)
    /// </summary>
    public class NumericStepper : MonoBehaviour
    {
    }
}
