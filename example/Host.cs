// The host's part (stands in for the Unity player): where the program's data lives and the scene it loads.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Host
{
    /// <summary>The project's Assets folder, found above the running program, else above this source file.</summary>
    public static string AssetsPath([CallerFilePath] string source = "")
    {
        return FindAssets(AppContext.BaseDirectory) ?? FindAssets(source);
    }

    static string FindAssets(string dir)
    {
        while (dir != null && !Directory.Exists(Path.Combine(dir, "src", "Assets")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir == null ? null : Path.Combine(dir, "src", "Assets");
    }

    public static void Setup(string dataRoot)
    {
        StandInHost.Reset();
        StandInHost.DataPath = AssetsPath();
        StandInHost.SetDataRoot(Path.Combine(dataRoot, "data"));
        StandInHost.ProductName = "GameCenter";
        StandInHost.Version = "1.0.9";
        StandInHost.SceneBuilder = BuildScene;
        BuildScene(0);
    }

    /// <summary>Builds scene i as Unity would load it.</summary>
    public static void BuildScene(int index)
    {
        if (index == 0 && UnityEngine.Object.FindObjectOfType<common.CommonController>() == null)
        {
            new GameObject("CommonController", typeof(common.CommonController));
        }
        new GameObject("Main Camera", typeof(Camera));
    }
}
