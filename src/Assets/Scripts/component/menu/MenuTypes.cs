/*
 * Kinds of menu list entries, and the callback that receives the selected index and option.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using common;

namespace component
{
    public enum MenuListOptionType
    {
        content,//标题
        seperator,//分割线
        spacer,//占位符
    }

    public delegate void OnMenuSelected(int index, MenuOption option);
}
