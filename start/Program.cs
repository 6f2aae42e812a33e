using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the editor's scene, runs its frames in real time and does what the person
/// types, one action a line (`help` lists them).
/// </summary>
public static class Program
{
    /// <summary>
    /// The time the editor runs after each action before the next is read, as a person would
    /// take to look.
    /// </summary>
    private const float SETTLE = 0.2f;

    public static int Main(string[] args)
    {
        Settings settings = new Settings();
        if (args.Length > 0)
        {
            settings.Server = args[0];
        }
        UserActions.RealTime = true;
        Scene.Build(settings);
        UserActions.Wait(SETTLE);
        Console.WriteLine("Editor started. Type `help` for the actions, `show` to see the screen.");

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!Application.QuitRequested)
        {
            if (lines.TryTake(out string line))
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                Act(line);
                UserActions.Wait(SETTLE);
                continue;
            }
            if (lines.IsCompleted)
            {
                break;
            }
            UserActions.Frame();
            next += UserActions.FRAME;
            int sleep = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }
        }
        Engine.Quit();
        return 0;
    }

    private static void Act(string line)
    {
        try
        {
            string answer = UserActions.Do(line);
            if (answer.Length > 0)
            {
                Console.WriteLine(answer);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("could not do that: " + e.Message);
        }
    }
}
