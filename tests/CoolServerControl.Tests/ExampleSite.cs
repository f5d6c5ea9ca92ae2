/*
 * Runs the example site for the site tests: it copies the test page into the example folder,
 * reserves two loopback ports, starts example/serve on them and waits until Default.aspx answers.
 * Dispose undoes these steps, and the constructor calls it itself when startup fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Starts the example site with example/serve on free ports (with TwoBars.aspx of this project
/// beside its Default.aspx) and stops it when the tests are done.
/// </summary>
public sealed class ExampleSite : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
    static readonly string TwoBarsPage = Path.Combine(Root, "example", "TwoBars.aspx");
    readonly Process server;

    public string Url { get; }

    public ExampleSite()
    {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwoBars.aspx"), TwoBarsPage, true);
        // Port 0 lets the system pick free ports. The listeners stop at once so the server can
        // bind the same numbers, the first for HTTP and the second for FastCGI.
        var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
        foreach (var listener in listeners) listener.Start();
        int[] ports = listeners.Select(listener => ((IPEndPoint)listener.LocalEndpoint).Port).ToArray();
        foreach (var listener in listeners) listener.Stop();
        Url = "http://127.0.0.1:" + ports[0] + "/";

        var start = new ProcessStartInfo("bash", "example/serve") { WorkingDirectory = Root, UseShellExecute = false };
        start.EnvironmentVariables["PORT"] = ports[0].ToString();
        start.EnvironmentVariables["FCGI_PORT"] = ports[1].ToString();
        server = Process.Start(start);

        // The sleep sits in the loop's step, so the first request goes out at once and later ones
        // follow a second apart.
        for (var waited = Stopwatch.StartNew(); ; Thread.Sleep(1000))
        {
            try
            {
                new WebClient().DownloadString(Url + "Default.aspx");
                return;
            }
            catch (WebException) when (waited.Elapsed < TimeSpan.FromMinutes(3) && !server.HasExited)
            {
            }
            catch
            {
                // Reached on any error other than a WebException, or on a WebException after three
                // minutes or once the server has exited. The server is stopped before the error
                // goes up.
                Dispose();
                throw;
            }
        }
    }

    public void Dispose()
    {
        Process.Start("kill", server.Id.ToString()).WaitForExit();
        server.WaitForExit(10000);
        File.Delete(TwoBarsPage);
    }
}
