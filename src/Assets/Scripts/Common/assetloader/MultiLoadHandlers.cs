/*
 * Callback signatures for batch loads: overall progress, each asset with its index, and a final
 * list of assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public delegate void OnMultiLoadProgress(float progress, int currentIndex, int total, string name);

    public delegate void OnMultiLoadComplete(List<object> assets, string name);

    public delegate void OnMultiLoadUpdate(object asset, int index, string name);
}
