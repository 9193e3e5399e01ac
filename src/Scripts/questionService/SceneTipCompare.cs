/*
 * Orders tips by ascending priority, with equal priorities comparing as 0, so after sorting the
 * highest-priority tip sits last, where playNext takes it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using component;
using System.Collections.Generic;

/// <summary>
/// SceneTip优先级高的提示先show
/// <summary>
public class SceneTipCompare : IComparer<SceneTipParams>
{
    int IComparer<SceneTipParams>.Compare(SceneTipParams a, SceneTipParams b)
    {
        if (a.priority > b.priority)
        {
            return 1;
        }
        else if (a.priority < b.priority)
        {
            return -1;
        }

        return 0;
    }
}
