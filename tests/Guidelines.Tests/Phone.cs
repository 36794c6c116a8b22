using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Guidelines.Tests
{
    /// <summary>
    /// Runs the built stand-ins: the server on a free loopback port over a copy of its data, and
    /// the device with its own storage folder, fed the commands a person types.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();

        StandIn(string project, string arguments)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll")}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public string Url { get; private set; }
        public string Data { get; private set; }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Guidelines.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        public static string NewFolder(string copyOf = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "guidelines-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (copyOf != null)
                foreach (var file in Directory.GetFiles(copyOf, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(folder, Path.GetRelativePath(copyOf, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            return folder;
        }

        /// <summary>
        /// The server over a copy of stubs/Server/data, at url or a free port.
        /// </summary>
        public static StandIn Server(string url = null)
        {
            url ??= FreeUrl();
            var data = NewFolder(Path.Combine(Root, "stubs", "Server", "data"));
            var server = new StandIn("Server", $"--address {url} --data \"{data}\"") { Url = url, Data = data };
            server.WaitFor("listening on");
            return server;
        }

        /// <summary>
        /// Edits one of the server's data files of the sample package, as a content editor would.
        /// </summary>
        public void EditData(string file, string text, string replacement)
        {
            var path = Path.Combine(Data, "uk.co.renlarix.guidelines.mobile", file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(text, replacement));
        }

        public static StandIn Device(string server, string home) => new StandIn("Device", $"--server {server} --home \"{home}\"");

        /// <summary>
        /// A whole session: the commands, then the end of input; returns what the device printed.
        /// </summary>
        public static string Run(string server, string home, params string[] commands)
        {
            using var device = Device(server, home);
            foreach (var command in commands)
                device.Send(command);
            return device.End();
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        public void WaitFor(string text)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Output.Contains(text))
            {
                if (DateTime.UtcNow > deadline || _process.HasExited)
                    throw new TimeoutException($"not seen: {text}\n{Output}");
                Thread.Sleep(50);
            }
        }

        public string End()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(120_000))
                throw new TimeoutException(Output);
            _process.WaitForExit();
            Assert.DoesNotContain("app crashed", Output);
            return Output;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }

    /// <summary>
    /// One server for the job tests, and a device folder that has downloaded the content and
    /// signed in, copied fresh for each test.
    /// </summary>
    public sealed class SignedInPhone : IDisposable
    {
        public StandIn Server { get; } = StandIn.Server();
        readonly string _template;

        public SignedInPhone()
        {
            _template = StandIn.NewFolder();
            StandIn.Run(Server.Url, _template, "type EntryUsername clinician", "type EntryPassword handbook", "press Sign In");
        }

        public string NewHome() => StandIn.NewFolder(_template);

        public string Run(params string[] commands) => StandIn.Run(Server.Url, NewHome(), commands);

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<SignedInPhone>
    {
    }
}
