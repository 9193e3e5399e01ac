// The host's part (stands in for the Unity player): loads the scene, runs the frame loop,
// feeds the commands typed on stdin and prints the screen as text.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        Host.Setup(Environment.CurrentDirectory);
        var commands = new BlockingCollection<string>();
        new Thread(() => ReadCommands(commands)) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        long frame = 0;
        while (!StandInHost.QuitRequested)
        {
            while (commands.TryTake(out string line))
            {
                if (!Run(line))
                {
                    Console.WriteLine(StandInHost.ScreenText());
                    return 0;
                }
            }
            StandInHost.Step(FrameTime);
            frame++;
            int wait = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
        Console.WriteLine(StandInHost.ScreenText());
        return 0;
    }

    static void ReadCommands(BlockingCollection<string> commands)
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] parts = line.Trim().Split(' ', 2);
            if (parts[0] == "wait" && parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                Thread.Sleep((int)(seconds * 1000));
                continue;
            }
            commands.Add(line);
        }
        commands.Add("quit");
    }

    /// <summary>One command: key K | axis NAME V | click X Y | click PATH | screen | quit</summary>
    static bool Run(string line)
    {
        string[] parts = line.Trim().Split(' ');
        switch (parts[0])
        {
            case "key":
                if (parts.Length < 2 || !Enum.TryParse(parts[1], out KeyCode key))
                {
                    goto default;
                }
                StandInHost.PressKey(key);
                break;
            case "axis":
                if (parts.Length < 3 || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    goto default;
                }
                StandInHost.SetAxis(parts[1], value);
                break;
            case "click":
                if (parts.Length == 1)
                {
                    goto default;
                }
                if (parts.Length == 3 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    StandInHost.ClickAt(new Vector2(x, y));
                }
                else
                {
                    GameObject target = GameObject.Find(line.Trim().Substring(6));
                    Console.WriteLine(target != null && StandInHost.Click(target) ? "clicked" : "nothing to click");
                }
                break;
            case "screen":
                Console.WriteLine(StandInHost.ScreenText());
                break;
            case "quit":
                return false;
            case "":
                break;
            default:
                Console.WriteLine("commands: key K | axis NAME V | click X Y | click PATH | wait S | screen | quit");
                break;
        }
        return true;
    }
}
