/*
 * Runs the device host as a child dotnet process and talks to it over standard input and output.
 * Each command is one line in, and the answer is every output line up to one that starts with "===
 * end". The host's error output is appended to host.log in the session's data folder. The
 * constructor reads the first screen, so Screen is set before the first Send. Dispose asks the
 * host to quit and kills it if it lingers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// The app on the device host, in a process of its own with its own data folder; commands are
    /// typed as a user would, and each answer is the screen that follows.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        private readonly Process _process;

        public DeviceSession(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "education-device-" + Guid.NewGuid().ToString("N"));
            // The test's own build configuration, taken from its output path: for
            // .../bin/Debug/net10.0/ the trim and GetDirectoryName give .../bin/Debug, whose name
            // is Debug, so the host is loaded from a build of the same configuration.
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
            var dll = Path.Combine(WebServiceFixture.RepositoryRoot, "stubs", "DeviceHost", "bin", configuration, "net10.0", "DeviceHost.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{DataFolder}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Created here as well, because host.log is written into this folder as soon as error
            // output arrives.
            Directory.CreateDirectory(DataFolder);
            var log = Path.Combine(DataFolder, "host.log");
            _process.ErrorDataReceived += (s, e) =>
            {
                // Error lines arrive on a thread-pool thread; the lock keeps appends to the log
                // from overlapping.
                lock (_process)
                    File.AppendAllText(log, e.Data + "\n");
            };
            _process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        public string DataFolder { get; }

        /// <summary>The screen as last printed.</summary>
        public string Screen { get; private set; }

        private string ReadScreen()
        {
            var screen = new StringBuilder();
            // Read on a task, so a host that stops answering fails the test after 90 seconds
            // instead of blocking it.
            var read = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    screen.AppendLine(line);
                    if (line.StartsWith("=== end"))
                        break;
                }
            });
            Assert.True(read.Wait(TimeSpan.FromSeconds(90)), "the device host did not answer: " + screen);
            return screen.ToString();
        }

        public string Send(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        /// <summary>Waits until the text shows; fails with the screen when it does not.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            // The host does the waiting; its answer contains "=== timeout" when the text did not
            // show within the given seconds.
            var screen = Send($"wait \"{text}\" {seconds}");
            Assert.False(screen.Contains("=== timeout"), $"\"{text}\" did not show:\n{screen}");
            return screen;
        }

        /// <summary>Passes the intro to the login page and signs in there.</summary>
        public string Login(string server, string user, string password, bool rememberMe = false)
        {
            WaitFor("#login_button_label");
            Send("type #inputfield_login_username " + user);
            Send("type #inputfield_login_password " + password);
            Send("type #inputfield_login_server " + server);
            if (rememberMe)
                Send("tap #checkbox_login_rememberMe");
            // Returns the screen right after the tap; callers wait for the next page themselves.
            return Send("tap #login_button_label");
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.WriteLine("quit");
                // Gives the host five seconds to quit, then kills it along with its child
                // processes; an InvalidOperationException from these calls is ignored, so
                // disposing does not fail a test.
                if (!_process.WaitForExit(5000))
                    _process.Kill(true);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
