// The start: loads scene 0, runs the given number of frames (default 300) and reports what the
// game does; it ends by itself.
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
        for (int i = 0; i < lFrames; i++)
        {
            Engine.Frame();
        }
        Console.WriteLine("[Start] Ran " + lFrames + " frames; " + Time.time.ToString("f1") + "s of game time; scene objects: "
            + string.Join(", ", Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(), b => b.GetType().Name)));
        return 0;
    }
}
