/*
 * Starts the local news site (a Python static file server over stubs/site) and an SNS script
 * before any test, each on a free loopback port. Their addresses and test AWS settings go into
 * environment variables for the app, and both processes stop when the test process exits. The
 * site's port is picked once, so SiteUrl stays valid when a test stops and restarts it, and
 * parallel tests are turned off because every test shares these processes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviLin.Tests;

/// <summary>
/// The news site (stubs/site under python3 -m http.server) and SNS (stubs/sns) stand-ins on
/// 127.0.0.1, started before any test and pointed at by the app's settings.
/// </summary>
static class Stands
{
    public static readonly string Root = FindRoot();
    static readonly int sitePort = FreePort();
    static readonly List<string> siteRequests = new();
    static Process site, sns;

    public static string SiteUrl => $"http://127.0.0.1:{sitePort}/";
    public static string SnsUrl { get; private set; }

    [ModuleInitializer]
    internal static void Start()
    {
        StartSite();
        int snsPort = FreePort();
        sns = Launch("python3", $"stubs/sns/sns_stand_in.py {snsPort}");
        var ready = new TaskCompletionSource();
        // The SNS script is ready once it prints a line starting with "ready"; the handler is
        // attached before reading begins so that line cannot be missed.
        sns.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("ready") == true) ready.TrySetResult(); };
        sns.BeginOutputReadLine();
        if (!ready.Task.Wait(TimeSpan.FromSeconds(60)))
            throw new InvalidOperationException("the SNS stand-in did not start");
        SnsUrl = $"http://127.0.0.1:{snsPort}";

        // These are set only after both servers answer, so the app a fixture starts later sees
        // working addresses.
        Environment.SetEnvironmentVariable("DALVILIN_SITE", SiteUrl);
        Environment.SetEnvironmentVariable("DALVILIN_SNS_URL", SnsUrl);
        Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
        Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "testing");
        Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "testing");
        Environment.SetEnvironmentVariable("AWS_EC2_METADATA_DISABLED", "true");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { StopSite(); Stop(sns); };
    }

    public static void StartSite()
    {
        site = Launch("python3", $"-m http.server {sitePort} --bind 127.0.0.1 --directory stubs/site");
        // The HTTP server logs each request to standard error; the lines are gathered under a lock
        // because the handler runs on another thread.
        site.ErrorDataReceived += (_, e) => { if (e.Data?.Contains("\"GET ") == true) lock (siteRequests) siteRequests.Add(e.Data); };
        site.BeginErrorReadLine();
        // Tries a TCP connect every 100 ms and gives up after 100 tries, about 10 seconds.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", sitePort).Dispose();
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("the site stand-in did not start");
    }

    public static void StopSite() => Stop(site);

    /// <summary>
    /// The paths and queries the site has served so far, in order.
    /// </summary>
    public static List<string> SiteRequests()
    {
        lock (siteRequests)
            return siteRequests.Select(r => r.Split('"')[1].Split(' ')[1]).ToList();
    }

    static Process Launch(string program, string arguments) => Process.Start(new ProcessStartInfo(program, arguments)
    {
        WorkingDirectory = Root,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
    });

    static void Stop(Process process)
    {
        // Kill(true) ends the whole process tree, and waiting for exit frees the port before
        // StartSite binds it again.
        if (!process.HasExited)
            process.Kill(true);
        process.WaitForExit();
    }

    static int FreePort()
    {
        // Port 0 lets the system assign a free port, which is read and then released for the
        // server to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output to the folder that holds stubs/site, which both servers
        // then use as their working directory for relative paths.
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "site")))
            dir = dir.Parent;
        return dir.FullName;
    }
}
