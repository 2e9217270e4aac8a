// Stand-in for the host of the game's content: a GET of /AssetBundles/<path> answers the file
// <data folder>/AssetBundles/<path> as it is, at once, or at Rate bytes a second when Rate is set
// (--bundle-rate N), as a slow connection brings it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class BundleHost
{
    public const string kPath = "/AssetBundles/";

    public static int Rate;

    public static void Send(string lDataFolder, string lPath, HttpListenerResponse lResponse)
    {
        string lFile = Path.Combine(lDataFolder, lPath.Substring(1));
        byte[] lBytes;
        if (File.Exists(lFile))
        {
            Console.WriteLine("[Server] GET " + lPath);
            lBytes = File.ReadAllBytes(lFile);
        }
        else
        {
            lResponse.StatusCode = 404;
            lBytes = Encoding.UTF8.GetBytes("Not found");
        }
        lResponse.ContentLength64 = lBytes.Length;
        // A tenth of the rate each tenth of a second.
        int lChunk = Rate > 0 ? Math.Max(1, Rate / 10) : Math.Max(1, lBytes.Length);
        for (int i = 0; i < lBytes.Length; i += lChunk)
        {
            if (i > 0)
            {
                Thread.Sleep(100);
            }
            lResponse.OutputStream.Write(lBytes, i, Math.Min(lChunk, lBytes.Length - i));
        }
        lResponse.Close();
    }
}
