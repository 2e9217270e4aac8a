// The start: loads scene 0, runs the given number of frames (default 300) at the pace of the
// frame clock, so that answers from the network come in as they would, plays the actions file
// (see Actions) as the player's hand, and reports what the game does; it ends by itself, quitting
// the game as the player closing it does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Host;

public static class Program
{
    public static int Main(string[] args)
    {
        int lFrames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Actions lActions = args.Length > 1 ? Actions.Read(args[1]) : new Actions();
        Scenes.Register();
        Report lReport = new Report();
        Engine.SceneLoaded += lIndex => Console.WriteLine("[Start] Frame " + Time.frameCount + ": scene " + lIndex + " loaded");
        Engine.LoadScene(0);
        System.Diagnostics.Stopwatch lClock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < lFrames; i++)
        {
            lActions.BeforeFrame(Time.frameCount + 1);
            Engine.Frame();
            lReport.AfterFrame();
            int lAhead = (int)(Time.realtimeSinceStartup * 1000 - lClock.ElapsedMilliseconds);
            if (lAhead > 0)
            {
                System.Threading.Thread.Sleep(lAhead);
            }
        }
        Engine.Quit();
        Console.WriteLine("[Start] Ran " + lFrames + " frames; " + Time.time.ToString("f1") + "s of game time");
        return 0;
    }
}
