/*
 * Starts a server for an ExampleCopy and gives tests an HttpClient aimed at it. The constructor
 * picks the port, launches the start script while gathering its output for error messages, and
 * polls until the ready path answers 200 OK. Dispose ends the script with SIGTERM and only then
 * lets the copy be deleted. DebugSite and ReleaseSite fix the debug flag so that xUnit can build
 * them as class fixtures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Bravanex.Web.Tests
{
    // A copy of the example, with the Checks page added, served by example/start on a loopback
    // port of its own until Dispose stops it. It serves once readyPath answers.
    public class Site : ExampleCopy
    {
        private readonly Process _start;
        /// <summary>
        /// Filled from the output and error event threads, hence the locks.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();
        /// <summary>
        /// Cookies are not kept between requests, so a theme cookie reaches only the request whose
        /// Get passes it.
        /// </summary>
        internal readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

        private readonly string _readyPath;

        public Site(bool debug, string readyPath = "Default.aspx") : base(debug)
        {
            // Checks.aspx comes from the Pages folder beside the test binaries and is copied
            // before the server starts.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pages", "Checks.aspx"), Path.Combine(Folder, "Checks.aspx"));
            _readyPath = readyPath;

            var port = FreePort();
            Client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            Client.Timeout = TimeSpan.FromMinutes(2);

            // The script comes from the example folder itself and receives the port and the copy's
            // folder as its two arguments.
            _start = new Process { StartInfo = new ProcessStartInfo("bash", string.Format("\"{0}/start\" {1} \"{2}\"", Example, port, Folder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            } };
            _start.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _start.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _start.Start();
            _start.BeginOutputReadLine();
            _start.BeginErrorReadLine();

            // Polling runs for three minutes in half-second steps, about 360 attempts, and stops
            // early if the script exits.
            var until = DateTime.Now.AddMinutes(3);
            while (!Serves())
            {
                if (_start.HasExited || DateTime.Now > until)
                {
                    // A constructor that throws leaves no object for xUnit to dispose, so the
                    // script and folder are cleaned up here.
                    Dispose();
                    throw new InvalidOperationException("example/start did not serve the site:\n" + _output);
                }
                Thread.Sleep(500);
            }
        }

        // A loopback port whose next one, which start gives fastcgi-mono-server4, is free too.
        private static int FreePort()
        {
            while (true)
            {
                // Port 0 lets the system choose a free port. The listener stops at once, so the
                // port is known to be free only at that moment.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    // If port + 1 is taken, Start throws SocketException and the loop tries again.
                    // For example, 40000 is returned only if 40001 also binds.
                    var next = new TcpListener(IPAddress.Loopback, port + 1);
                    next.Start();
                    next.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        private bool Serves()
        {
            try
            {
                // A refused connection or a timeout reaches here wrapped in AggregateException and
                // counts as not serving yet; any status other than 200 also means wait.
                return Get(_readyPath).StatusCode == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        internal HttpResponseMessage Get(string path, string cookie = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (cookie != null)
            {
                request.Headers.Add("Cookie", cookie);
            }
            return Client.SendAsync(request).Result;
        }

        internal string Text(string path, string cookie = null)
        {
            var response = Get(path, cookie);
            // Throws for a non-success status, so tests that expect an error use Get instead.
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        public override void Dispose()
        {
            // The script gets SIGTERM through the kill command, and Dispose waits for it to exit.
            if (!_start.HasExited)
            {
                Process.Start("kill", "-TERM " + _start.Id).WaitForExit();
                _start.WaitForExit();
            }
            Client.Dispose();
            // The folder is deleted last, after the server no longer serves from it.
            base.Dispose();
        }
    }

    /// <summary>
    /// A class fixture needs a parameterless constructor, so each debug flag has its own subclass.
    /// </summary>
    public sealed class DebugSite : Site
    {
        public DebugSite() : base(true)
        {
        }
    }

    public sealed class ReleaseSite : Site
    {
        public ReleaseSite() : base(false)
        {
        }
    }
}
