/*
 * Converts arrays and lists into UI option collections (MenuOption entries and Unity
 * Dropdown.OptionData), copies clamped slices of arrays and lists, and compares arrays as
 * multisets where order is ignored but repeated values count. Every method is static and
 * independent, with no shared state. Each UI helper maps elements to text through ToString() and
 * an optional format string. The two comparison methods share one approach: each match is removed
 * from a working copy of the first array.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;

using component;

public class ObjectUtils
{
    /// <summary>
    /// Each element becomes its ToString() text, passed to format as argument {0} when format is
    /// given, e.g. format "x{0}" and element 3 give "x3". A null element yields a MenuOption with
    /// null text rather than being skipped, so a non-empty input gives a result of the same length.
    /// </summary>
    public static MenuOption[] getMenuOptionsFromArray<T>(T[] options, string format = null)
    {
        if (options == null || options.Length == 0)
        {
            return new MenuOption[0];
        }
        MenuOption[] list = new MenuOption[options.Length];
        for (int index = 0; index < options.Length; index++)
        {
            string text = null;
            if (options[index] != null)
            {
                text = format != null ? string.Format(format, options[index].ToString()) : options[index].ToString();
            }
            list[index] = new MenuOption(text, null, true);
        }
        return list;
    }

    /// <summary>
    /// Same conversion as the array overload, element for element, over a List.
    /// </summary>
    public static MenuOption[] getMenuOptionsFromList<T>(List<T> options, string format = null)
    {
        if (options == null || options.Count == 0)
        {
            return new MenuOption[0];
        }
        MenuOption[] list = new MenuOption[options.Count];
        for (int index = 0; index < options.Count; index++)
        {
            string text = null;
            if (options[index] != null)
            {
                text = format != null ? string.Format(format, options[index].ToString()) : options[index].ToString();
            }
            list[index] = new MenuOption(text, null, true);
        }
        return list;
    }

    /// <summary>
    /// Builds Unity dropdown entries with the same text rule as the menu helpers. Null or empty
    /// input gives a new empty list, never null.
    /// </summary>
    public static List<Dropdown.OptionData> getDropdownOptionsFromArray<T>(T[] options, string format = null)
    {
        if (options == null || options.Length == 0)
        {
            return new List<Dropdown.OptionData>();
        }
        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        for (int index = 0; index < options.Length; index++)
        {
            string text = format != null ? string.Format(format, options[index].ToString()) : options[index].ToString();
            list.Add(new Dropdown.OptionData(text));
        }
        return list;
    }

    /// <summary>
    /// List counterpart of the array overload above.
    /// </summary>
    public static List<Dropdown.OptionData> getDropdownOptionsFromList<T>(List<T> options, string format = null)
    {
        if (options == null || options.Count == 0)
        {
            return new List<Dropdown.OptionData>();
        }
        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        for (int index = 0; index < options.Count; index++)
        {
            string text = format != null ? string.Format(format, options[index].ToString()) : options[index].ToString();
            list.Add(new Dropdown.OptionData(text));
        }
        return list;
    }

    /// <summary>
    /// Copies a slice into a list of object, boxing value types. startIndex is clamped into [0,
    /// Count-1], a count of zero or less means "to the end", and a larger count is cut to what
    /// remains. Example: Count 5, startIndex 7, count 0 → startIndex 4, count 1, returning only the
    /// last element.
    /// </summary>
    public static List<object> transferToObjects<T>(List<T> listdata, int startIndex = 0, int count = 0)
    {
        List<object> list = new List<object>();
        if (listdata == null || listdata.Count == 0)
        {
            return list;
        }
        if (startIndex < 0)
        {
            startIndex = 0;
        }
        else if (startIndex > listdata.Count - 1)
        {
            startIndex = listdata.Count - 1;
        }
        if (count <= 0)
        {
            count = listdata.Count - startIndex;
        }
        else if (count > listdata.Count - startIndex)
        {
            count = listdata.Count - startIndex;
        }
        int maxIndex = startIndex + count;
        for (int i = startIndex; i < maxIndex; i++)
        {
            if (list.Count >= count)
            {
                break;
            }
            list.Add(listdata[i]);
        }
        return list;
    }

    /// <summary>
    /// Same clamping as transferToObjects, but keeps the element type. For example, length 4,
    /// startIndex -2 and count 10 give startIndex 0 and count 4, which is the whole array.
    /// </summary>
    public static List<T> transferArrayToList<T>(T[] array, int startIndex = 0, int count = 0)
    {
        List<T> list = new List<T>();
        if (array == null || array.Length == 0)
        {
            return list;
        }
        if (startIndex < 0)
        {
            startIndex = 0;
        }
        else if (startIndex > array.Length - 1)
        {
            startIndex = array.Length - 1;
        }
        if (count <= 0)
        {
            count = array.Length - startIndex;
        }
        else if (count > array.Length - startIndex)
        {
            count = array.Length - startIndex;
        }
        int maxIndex = startIndex + count;
        for (int i = startIndex; i < maxIndex; i++)
        {
            if (list.Count >= count)
            {
                break;
            }

            list.Add(array[i]);
        }
        return list;
    }

    /// <summary>
    /// 判断两个数组的内容是否完全相同，除开顺序因素
    /// 即：判断两个数组的内容是否相同，顺序可以不同
    /// </summary>
    /// <param name="arr1"></param>
    /// <param name="arr2"></param>
    /// <returns></returns>
    public static bool isArrayEqualIgnoreOrder<T>(T[] arr1, T[] arr2)
    {
        if (arr1.Length != arr2.Length)
        {
            return false;
        }
        int arrLen = arr1.Length;
        List<T> dataArr1 = new List<T>();
        for (int i = 0; i < arrLen; i++)
        {
            dataArr1.Add(arr1[i]);
        }

        // Each arr2 element is matched against the copy of arr1 and the match removed, so
        // duplicates must occur equally often. [1,1,2] vs [1,2,2] removes 1 and then 2, and the
        // second 2 finds nothing, returning false. Equality is the list's default comparison for
        // T.
        for (int i = 0; i < arrLen; i++)
        {
            int index = dataArr1.IndexOf(arr2[i]);
            if (index == -1)
            {
                return false;
            }
            else
            {
                dataArr1.RemoveAt(index);
            }
        }

        return dataArr1.Count == 0;
    }

    /// <summary>
    /// 判断数组arr1是否包含数字arr2
    /// </summary>
    /// <param name="arr1"></param>
    /// <param name="arr2"></param>
    /// <returns></returns>
    public static bool isArrayContainsOther<T>(T[] arr1, T[] arr2)
    {
        // An empty or null arr2 counts as contained, even when arr1 is null.
        if (arr2 == null || arr2.Length == 0)
        {
            return true;
        }
        if (arr1 == null && arr2 != null && arr2.Length > 0)
        {
            return false;
        }
        int arr1Len = arr1.Length;
        if (arr1Len < arr2.Length)
        {
            return false;
        }
        List<T> dataArr1 = new List<T>();
        for (int i = 0; i < arr1Len; i++)
        {
            dataArr1.Add(arr1[i]);
        }
        // Each match is removed, so repeated values need as many copies in arr1: [1,2,3] contains
        // [3,1] but not [1,1].
        for (int i = 0; i < arr2.Length; i++)
        {
            int index = dataArr1.IndexOf(arr2[i]);
            if (index == -1)
            {
                return false;
            }
            else
            {
                dataArr1.RemoveAt(index);
            }
        }
        return true;
    }
}
