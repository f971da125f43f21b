using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using Android.Runtime;
using TelvaRio.Droid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelvaRio.Tests
{
    /// <summary>Paths of the solution's built programs, found from this test's own output folder.</summary>
    internal static class Built
    {
        private static readonly string Output = AppContext.BaseDirectory;
        /// <summary>
        /// The output folder is bin/CONFIG/net10.0/, so its parent's name is the build
        /// configuration, e.g. Debug, which Program uses to find the other projects' output of the
        /// same build.
        /// </summary>
        private static readonly string Configuration = new DirectoryInfo(Output).Parent.Name;
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(Output);
            while (!File.Exists(Path.Combine(dir.FullName, "TelvaRio.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// E.g. Program("start", "TelvaRio.Start.dll") gives
        /// ROOT/start/bin/Debug/net10.0/TelvaRio.Start.dll, so the project must be built in the
        /// same configuration and for net10.0.
        /// </summary>
        public static string Program(string project, string dll) =>
            Path.Combine(Root, project, "bin", Configuration, "net10.0", dll);

        public static string TempFolder()
        {
            // The GUID makes each folder new, so no two tests or runs share data by chance.
            var folder = Path.Combine(Path.GetTempPath(), "telvario-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>The print-center server stand-in, run as its README says, on a loopback address.</summary>
    public sealed class Server : IDisposable
    {
        private Process _process;
        private readonly string[] _settings;

        public Server(string host, params string[] settings)
        {
            Host = host;
            // The jobs folder is made once here and not in Start, so a Stop and Start keep the
            // stored jobs.
            JobsFolder = Built.TempFolder();
            _settings = settings;
            Start();
        }

        public string Host { get; }

        public string JobsFolder { get; }

        public void Start()
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { Built.Program("stubs/EvritroServer", "EvritroServer.dll"), "--urls", $"http://{Host}:80", "--JobsFolder", JobsFolder }.Concat(_settings))
                info.ArgumentList.Add(argument);
            _process = Process.Start(info);
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Application started"))
            {
            }
            Assert.NotNull(line);
            // Both streams are drained in the background from here on, so a full pipe cannot stall
            // the server.
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            _process.StandardError.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Stop()
        {
            // Kills the whole process tree and waits for it, so the address and port are free for
            // a following Start.
            _process.Kill(true);
            _process.WaitForExit();
        }

        /// <summary>
        /// Full paths of the files directly in the user's folder, without the .json metadata;
        /// released jobs in subfolders are not listed.
        /// </summary>
        public string[] Jobs(string user) => Directory.Exists(Path.Combine(JobsFolder, user))
            ? Directory.GetFiles(Path.Combine(JobsFolder, user)).Where(f => !f.EndsWith(".json")).ToArray()
            : Array.Empty<string>();

        public void Dispose() => Stop();
    }

    /// <summary>The app in this process, joined as MainApplication joins it, on a stand-in device.</summary>
    internal static class App
    {
        /// <summary>
        /// Built at first use and kept for the whole test process, so every test shares one device
        /// and one started app.
        /// </summary>
        private static readonly Lazy<Device> Started = new Lazy<Device>(() =>
        {
            var device = new Device(Built.TempFolder());
            device.Run(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate());
            return device;
        });

        public static Device Device => Started.Value;

        public static T Get<T>()
        {
            // Forces the start, so the app's OnCreate has run before ServiceLocator.Current is
            // read.
            _ = Started.Value;
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<T>();
        }
    }

    /// <summary>Runs the start program with a script on its standard input, as a person's console.</summary>
    internal static class Phone
    {
        /// <summary>The screen printed at the start, then the one after each command.</summary>
        public static string[] Run(string dataFolder, params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Built.Program("start", "TelvaRio.Start.dll"));
            // Points the start program at the data folder, so two runs on one folder share saved
            // state.
            info.Environment["DEVICE_DATA"] = dataFolder;
            using var process = Process.Start(info);
            // The error stream is read in the background while commands are written and output
            // read, and is shown with the output if the run fails.
            var log = process.StandardError.ReadToEndAsync();
            foreach (var command in commands) process.StandardInput.WriteLine(command);
            // Closing the input ends the script; the program must then exit within two minutes and
            // with code 0.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            Assert.True(process.ExitCode == 0, output + log.Result);
            // Each screen after the first follows a "> " prompt at a line start, so N commands
            // give N + 1 screens, e.g. 7 for SignIn's six.
            var screens = output.Split("\n> ");
            Assert.True(screens.Length == commands.Length + 1, output + log.Result);
            return screens;
        }

        /// <summary>
        /// Six commands: the domain form with port 80, then the login form with the given name and
        /// password.
        /// </summary>
        public static string[] SignIn(string host, string user = "alice", string password = "wonderland") => new[]
        {
            "type DomainEditText " + host, "type DomainPort 80", "tap ConnectButton",
            "type UsernameEdit " + user, "type PasswordEdit " + password, "tap LoginButton"
        };
    }
}
