using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the example does, in a fresh working folder of its own. The previous
/// kiosk is closed first and the program's singletons are dropped, as a new process would have them.
/// </summary>
public class Kiosk : IDisposable
{
    public string Folder { get; }

    static Kiosk()
    {
        // the Windows programs the kiosk runs lie beside the program (example's output), which
        // under the test host is not the running executable's folder
        Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <param name="folder">a previous kiosk's folder, to start again on its data</param>
    public Kiosk(string folder = null)
    {
        StandInHost.Reset();
        ResetSingletons();
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        Host.Setup(Folder);
    }

    /// <summary>Singletons made when their class loads, not on first use.</summary>
    static readonly Type[] Eager = { typeof(LayerManager), typeof(common.AssetLoaderUtils), typeof(common.PopupUtils), typeof(common.AudioUtils) };

    /// <summary>ResourceUtils' open dynamics bundle, which a new process opens anew.</summary>
    static readonly FieldInfo Bundle = typeof(ResourceUtils).GetField("assets", BindingFlags.Static | BindingFlags.NonPublic);

    static void ResetSingletons()
    {
        Bundle.SetValue(null, null);
        ui.game.ScreenSizeInit.Inited = false;
        foreach (Type type in typeof(CommonModel).Assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition)
            {
                continue;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == type && !field.IsInitOnly && !field.IsLiteral)
                {
                    field.SetValue(null, Array.IndexOf(Eager, type) >= 0 ? Activator.CreateInstance(type) : null);
                }
            }
        }
    }

    /// <summary>ResourceUtils reads the shipped dynamics bundle with the tests' own files (TestAssets/dynamics.assetbundle) added.</summary>
    public void UseTestBundle()
    {
        string from = Path.Combine(AppContext.BaseDirectory, "TestAssets", "dynamics.assetbundle"), bundle = Path.Combine(Folder, "dynamics.assetbundle");
        File.Copy(ResourceUtils.assetbundlePath, bundle);
        using (ZipArchive zip = ZipFile.Open(bundle, ZipArchiveMode.Update))
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                zip.CreateEntryFromFile(file, Path.GetRelativePath(from, file));
            }
        }
        Bundle.SetValue(null, AssetBundle.LoadFromFile(bundle));
    }

    public void Dispose()
    {
        StandInHost.Reset();
    }
}
