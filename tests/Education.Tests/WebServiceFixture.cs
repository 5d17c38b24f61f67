/*
 * Prepares the shared test environment. The constructor points the app's data location and cache
 * name at a new temporary folder. Server starts the WebService process from the repository's stubs
 * folder on a free loopback port, caching one process per combination of arguments. Tests hand the
 * returned URL to the app or to LoginAsync, which repeats LoginPage's steps on the process-wide
 * DataManagerComp singleton. Stop kills the server at one URL and Dispose kills all that are left,
 * while AppCollection gives every class in the "App" collection this one instance, and xUnit runs
 * a collection's tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Education.DataController;
using Education.Helpers;
using EducationCore.DataControllerCore;
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// Gives the app a fresh data folder and starts web-service stand-ins (one per generation and
    /// token lifetime) on free ports; they are stopped when the tests end.
    /// </summary>
    public class WebServiceFixture : IDisposable
    {
        /// <summary>
        /// Keyed by the argument string built in Server; each entry keeps the process and its URL
        /// so Stop and Dispose can kill it.
        /// </summary>
        private readonly Dictionary<string, (Process Process, string Url)> _servers = new Dictionary<string, (Process, string)>();

        public WebServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "education-tests-" + Guid.NewGuid().ToString("N"));
            // On Unix, .NET resolves paths such as local application data through this variable,
            // so they point into the fresh folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // Akavache uses the application name for its cache location, keeping the tests' cache
            // apart.
            BlobCache.ApplicationName = "EducationTests";
        }

        public string DataFolder { get; }

        public static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the output folder until one holds Education.sln, so the test
                // binaries must sit below that folder.
                while (!File.Exists(Path.Combine(folder.FullName, "Education.sln")))
                    folder = folder.Parent;
                return folder.FullName;
            }
        }

        /// <summary>The address of a running stand-in of that generation ("classic" or "ecs").</summary>
        public string Server(string generation, int tokenSeconds = 3600, string seedFile = null, int refreshTokenSeconds = 1209600)
        {
            // A null seed adds nothing: Server("ecs", 100) gives the key "ecs1001209600". Each
            // seed copy has its own path and so its own process.
            var name = generation + tokenSeconds + seedFile + refreshTokenSeconds;
            lock (_servers)
            {
                if (_servers.TryGetValue(name, out var running))
                    return running.Url;
                // Port 0 lets the OS pick a free port, and the listener is stopped at once so the
                // new process can bind it.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                var url = $"https://127.0.0.1:{port}";
                // For a base directory such as .../bin/Debug/net10.0/, trimming the slash and
                // taking the parent's name yields "Debug", so the WebService build of the same
                // configuration is started.
                var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
                var dll = Path.Combine(RepositoryRoot, "stubs", "WebService", "bin", configuration, "net10.0", "WebService.dll");
                var process = Process.Start(new ProcessStartInfo("dotnet",
                    $"\"{dll}\" --urls {url} --generation {generation} --token-seconds {tokenSeconds} --refresh-token-seconds {refreshTokenSeconds}"
                    + (seedFile == null ? "" : $" --seed \"{seedFile}\""))
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                // Server returns only once the process answers, and the entry is stored only then.
                WaitUntilUp(url);
                _servers[name] = (process, url);
                return url;
            }
        }

        private static void WaitUntilUp(string url)
        {
            using var client = new HttpClient();
            // Up to 100 attempts 200 ms apart, about 20 s in all; any HTTP response counts as up,
            // and only a failed request, surfacing as AggregateException from Wait, is retried.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    client.GetAsync(url).Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new Exception("The web-service stand-in did not start at " + url);
        }

        /// <summary>Stops the stand-in at that address, so the app no longer reaches it.</summary>
        public void Stop(string url)
        {
            // ToList copies the matches so entries can be removed while looping. Once an entry is
            // removed, a later Server call with the same arguments starts a new process.
            lock (_servers)
                foreach (var server in _servers.Where(s => s.Value.Url == url).ToList())
                {
                    server.Value.Process.Kill(true);
                    _servers.Remove(server.Key);
                }
        }

        /// <summary>A copy of the stand-in's seed file; a server started with it answers from its edited state.</summary>
        public string CopyOfSeed()
        {
            // The copy goes into the fixture's data folder, which is created first because nothing
            // else may have made it yet.
            var file = Path.Combine(DataFolder, Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(DataFolder);
            File.Copy(Path.Combine(RepositoryRoot, "stubs", "WebService", "seed.json"), file);
            return file;
        }

        /// <summary>The steps of LoginPage.LoginAsync up to the page switch.</summary>
        public static async Task<string> LoginAsync(string serverUrl, string user, string password)
        {
            var localStore = DataManagerComp.Instance;
            // Logging out and clearing the cache first keeps the tokens and data of an earlier
            // test from affecting this login.
            await localStore.EsAuthManager.LogoutAsync();
            localStore.ClearCache();
            await localStore.EsAuthManager.SaveAuthUsernameAsync(user);
            // The URL decides the generation, and UseECS is set before the credentials are
            // checked.
            Settings.UseECS = await DataUiManager.Instance.GetUsedService(serverUrl);
            return await localStore.EsAuthManager.CheckAuthSettingsAsync(
                new AuthSettings { ServerUrl = serverUrl, Username = user, Password = password });
        }

        public void Dispose()
        {
            // Kills every process still registered, together with its child processes.
            foreach (var server in _servers.Values)
                server.Process.Kill(true);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<WebServiceFixture>
    {
    }
}
