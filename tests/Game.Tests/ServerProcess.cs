// The stand-in server, started as its own process on a free loopback port for a class of tests,
// and the client pointed at it through a server definitions asset and the build's settings in a
// folder of its own.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.Host;

public class ServerProcess : IDisposable
{
    readonly Process m_Process;
    public readonly int Port;
    public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "GameTests", "server-" + Guid.NewGuid().ToString("N"));
    public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

    public ServerProcess() : this(3600)
    {
    }

    protected ServerProcess(int lSessionSeconds)
    {
        TcpListener lFree = new TcpListener(IPAddress.Loopback, 0);
        lFree.Start();
        Port = ((IPEndPoint)lFree.LocalEndpoint).Port;
        lFree.Stop();
        Directory.CreateDirectory(Path.Combine(DataFolder, "StaticData"));
        string lConfiguration = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(AppContext.BaseDirectory)));
        string lServer = Path.Combine(EngineTest.ProjectFolder, "stubs/Server/bin", lConfiguration, "net10.0/Server.dll");
        m_Process = Process.Start(new ProcessStartInfo("dotnet", "\"" + lServer + "\" " + Port + " --session-seconds " + lSessionSeconds + " --data \"" + DataFolder + "\"")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        // The server logs each request it answers.
        m_Process.OutputDataReceived += (lSender, lLine) => Output.Enqueue(lLine.Data);
        m_Process.BeginOutputReadLine();
        for (int i = 0; i < 200; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", Port).Dispose();
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        throw new Exception("The stand-in server did not start: " + lServer);
    }

    /// <summary>Writes the server definitions the client loads, pointing at this server.</summary>
    public void PointClientHere()
    {
        string lFolder = Path.Combine(DataFolder, "Resources");
        Directory.CreateDirectory(lFolder);
        File.WriteAllText(Path.Combine(lFolder, "SelnoRelterDefinitions.asset"),
            "{\"m_Script\":\"EvneDor.SelnoRelterDefinitions\",\"SelnoRelters\":[{\"Name\":\"Default\",\"DevSeedAddresses\":[\"127.0.0.1:" + Port
            + "\"],\"LiveSeedAddresses\":[],\"Options\":{\"errorMode\":0,\"networkErrorAsSelnoRelError\":false}}]}");
        WriteBuildConfig(lFolder, Port);
        Engine.ResourceFolders.Clear();
        Engine.ResourceFolders.Add(lFolder);
        Engine.ResourceFolders.Add(Path.Combine(EngineTest.ProjectFolder, "Resources"));
    }

    /// <summary>Writes the project's build settings into the folder with the bundles' host at the port.</summary>
    public static void WriteBuildConfig(string lFolder, int lPort)
    {
        string lSettings = File.ReadAllText(Path.Combine(EngineTest.ProjectFolder, "Resources", "BuildConfig.json"));
        File.WriteAllText(Path.Combine(lFolder, "BuildConfig.json"), Regex.Replace(lSettings, @"127\.0\.0\.1:\d+", "127.0.0.1:" + lPort));
    }

    /// <summary>Posts a batch of requests as another client would, in the session given; its answers.</summary>
    public JsonArray Post(string lSessionId, params string[] lRequests)
    {
        using (HttpClient lClient = new HttpClient())
        {
            HttpRequestMessage lMessage = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + Port + "/api") { Content = new StringContent("{\"r\":[" + string.Join(",", lRequests) + "]}") };
            if (lSessionId != null)
            {
                lMessage.Headers.Add("sessionid", lSessionId);
            }
            return JsonNode.Parse(lClient.Send(lMessage).Content.ReadAsStringAsync().Result)["r"].AsArray();
        }
    }

    public void Dispose()
    {
        m_Process.Kill();
        m_Process.WaitForExit();
    }
}

public class ShortSessionServer : ServerProcess
{
    public ShortSessionServer() : base(1)
    {
    }
}
