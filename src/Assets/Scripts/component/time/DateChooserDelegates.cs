/*
 * Parameterless callbacks for a date chooser's selection change and scrolling.
 */
using common;

namespace component
{
    /// <summary>
    /// 选中回调
    /// </summary>
    public delegate void OnDateSelectChanged();
    public delegate void OnDateScroll();
}
