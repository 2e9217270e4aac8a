// The start: loads scene 0, runs the given number of frames (default 300) at the pace of the
// frame clock, so that answers from the network come in as they would, and reports what the game
// does; it ends by itself.
using System;
using UnityEngine;
using UnityEngine.Host;

public static class Program
{
    public static int Main(string[] args)
    {
        int lFrames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Scenes.Register();
        Engine.SceneLoaded += lIndex => Console.WriteLine("[Start] Frame " + Time.frameCount + ": scene " + lIndex + " loaded");
        Engine.LoadScene(0);
        string lSession = null;
        System.Diagnostics.Stopwatch lClock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < lFrames; i++)
        {
            Engine.Frame();
            EvneDor.AuthenticatedSelnoRelter lClient = EvneDor.SelnoRelterManager.Instance.GetSelnoRelter();
            if (lClient != null && lClient.Session != null && lClient.Session.SessionId != lSession)
            {
                lSession = lClient.Session.SessionId;
                Console.WriteLine("[Start] Frame " + Time.frameCount + ": signed in to the server, session " + lSession);
            }
            int lAhead = (int)(Time.realtimeSinceStartup * 1000 - lClock.ElapsedMilliseconds);
            if (lAhead > 0)
            {
                System.Threading.Thread.Sleep(lAhead);
            }
        }
        Console.WriteLine("[Start] Ran " + lFrames + " frames; " + Time.time.ToString("f1") + "s of game time; scene objects: "
            + string.Join(", ", Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(), b => b.GetType().Name)));
        return 0;
    }
}
