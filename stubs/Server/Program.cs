// Stand-in for the game's server: listens on 127.0.0.1 on the port given first on the command line
// and answers the client library until stopped. Options: --session-seconds N (how long a signed-in
// session lasts, 3600 by default) and --data FOLDER (static data documents in FOLDER/StaticData,
// the store catalogue in FOLDER/StoreFronts.json, the generic configuration in
// FOLDER/GenericConfiguration.json, the required client version per platform in
// FOLDER/RequiredClientVersion.json, the ad priority list per platform in FOLDER/AdPriority.json,
// the bulletins in FOLDER/Bulletins.json and the challenges in FOLDER/Challenges.json; by default
// the Data folder shipped with the server), and --bundle-rate N (see BundleHost).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Server PORT [--session-seconds N] [--data FOLDER] [--bundle-rate N]");
            return 2;
        }
        int lPort = int.Parse(args[0]);
        GameServer lServer = new GameServer(lPort);
        lServer.DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--session-seconds")
            {
                lServer.SessionLifetime = TimeSpan.FromSeconds(double.Parse(args[i + 1]));
            }
            else if (args[i] == "--data")
            {
                lServer.DataFolder = args[i + 1];
            }
            else if (args[i] == "--bundle-rate")
            {
                BundleHost.Rate = int.Parse(args[i + 1]);
            }
        }

        HttpListener lListener = new HttpListener();
        lListener.Prefixes.Add("http://127.0.0.1:" + lPort + "/");
        lListener.Start();
        Console.WriteLine("[Server] Listening on 127.0.0.1:" + lPort);
        while (true)
        {
            HttpListenerContext lContext = lListener.GetContext();
            Task.Run(() => Answer(lServer, lContext));
        }
    }

    static void Answer(GameServer lServer, HttpListenerContext lContext)
    {
        string lPath = lContext.Request.Url.AbsolutePath;
        if (lContext.Request.HttpMethod == "GET" && lPath.StartsWith(BundleHost.kPath))
        {
            BundleHost.Send(lServer.DataFolder, lPath, lContext.Response);
            return;
        }
        string lAnswer;
        try
        {
            if (lContext.Request.HttpMethod == "GET" && lPath.StartsWith("/required-client-version/"))
            {
                lAnswer = lServer.RequiredClientVersion(lPath.Substring("/required-client-version/".Length));
            }
            else if (lContext.Request.HttpMethod == "POST" && lPath == "/api")
            {
                string lBody = new StreamReader(lContext.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lAnswer = lServer.Batch(lBody, lContext.Request.Headers["sessionid"], lContext.Request.Headers["clientversion"], lContext.Request.Headers["clientplatform"]);
            }
            else
            {
                lContext.Response.StatusCode = 404;
                lAnswer = "Not found";
            }
        }
        catch (Exception lException)
        {
            Console.Error.WriteLine("[Server] " + lException);
            lContext.Response.StatusCode = 500;
            lAnswer = lException.Message;
        }
        byte[] lBytes = Encoding.UTF8.GetBytes(lAnswer);
        lContext.Response.ContentLength64 = lBytes.Length;
        lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
        lContext.Response.Close();
    }
}
