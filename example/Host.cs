// The host's part (stands in for the Unity player): where the program's data lives and the scene it loads.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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
        // the player's data folder beside the program (Resources, StreamingAssets, the version), which an update replaces
        string data = Path.Combine(AppContext.BaseDirectory, "GameCenter_Data");
        bool fresh = !Directory.Exists(Path.Combine(dataRoot, "data"));
        StandInHost.Reset();
        StandInHost.DataPath = data;
        StandInHost.SetDataRoot(Path.Combine(dataRoot, "data"));
        StandInHost.ProductName = "GameCenter";
        StandInHost.Version = File.ReadAllText(Path.Combine(data, "version.txt")).Trim();
        StandInHost.SceneBuilder = BuildScene;
        // the seat's My Documents (the update cache), which a Windows user always has
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        if (fresh)
        {
            InstallGames(dataRoot);
        }
        // Windows' regedit, which the code runs by its full Windows path: on Linux that path is one
        // file name, found beside the program like the other Windows programs (stubs/Windows)
        string regedit = Path.Combine(AppContext.BaseDirectory, @"C:\Windows\SysWOW64\regedit.exe");
        if (!File.Exists(regedit))
        {
            File.CreateSymbolicLink(regedit, "regedit.exe");
        }
        standin_reset();
        standin_add_window(StandInHost.ProductName, 0);
        BuildScene(0);
    }

    // The player's own window, in the user32 stand-in's window table (stubs/user32).
    [DllImport("user32.dll")] static extern IntPtr standin_add_window(string title, int pid);
    [DllImport("user32.dll")] static extern void standin_reset();

    /// <summary>
    /// Lays out the seat's disk in a new working folder as a deployment would: the game resources
    /// under D:/GameRes and, for each installed game of the table, the stand-in game at its exe path.
    /// </summary>
    static void InstallGames(string folder)
    {
        string repo = Path.GetDirectoryName(Path.GetDirectoryName(AssetsPath()));
        string res = Path.Combine(folder, "D:", "GameRes");
        Directory.CreateDirectory(res);
        foreach (string file in Directory.GetFiles(Path.Combine(AssetsPath(), "StreamingAssets", "GameRes")))
        {
            File.Copy(file, Path.Combine(res, Path.GetFileName(file)), true);
        }
        LocalDataUtil.Init();
        foreach (lo.GameSetting game in LocalDataUtil.GetAllGameSetting())
        {
            string exe = Path.Combine(folder, game.exe);
            if (game.status != GameStatus.add && !File.Exists(exe))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.Copy(Path.Combine(repo, "stubs", "Game", "game.exe"), exe);
            }
        }
    }

    /// <summary>Builds the scene at index as Unity would load it.</summary>
    public static void BuildScene(int index)
    {
        GameCenterScene.Build();
    }
}
