using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as the example does, in a fresh folder of its own.</summary>
public class Kiosk : IDisposable
{
    public string Folder { get; }

    public Kiosk()
    {
        Folder = Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        Host.Setup(Folder);
    }

    public void Dispose()
    {
        UnityEngine.StandInHost.Reset();
    }
}
