// Test fixtures around the device stand-in (stubs/DeviceSimulator): each starts it under mono with a temporary
// folder for its files, waits for its ready line and stops it by its process id.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ReplicationUtility.Tests.Fixtures
{
    public abstract class DeviceStandIn : IDisposable
    {
        public const string DefaultName = "MX-SIM", DefaultVersion = "1.0";

        private readonly List<string> _output = new List<string>();
        private Process _process;

        protected DeviceStandIn()
        {
            Folder = Path.Combine(Path.GetTempPath(), "device-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Name { get; private set; } = DefaultName;
        public string Version { get; private set; } = DefaultVersion;
        public string Password { get; private set; }
        public byte Address { get; private set; } = 1;

        /// <summary>The stand-in's files, as &lt;number&gt;.bin.</summary>
        public string Folder { get; }

        /// <summary>What the stand-in printed so far, one request a line.</summary>
        public string[] Output { get { lock (_output) return _output.ToArray(); } }

        /// <summary>Starts the stand-in with these settings and the line arguments; returns its ready line.</summary>
        protected string Start(string name, string version, string password, byte address, params string[] line)
        {
            Name = name;
            Version = version;
            Password = password;
            Address = address;
            var args = new[] { ExePath, "--address", address.ToString(), "--name", name, "--version", version, "--folder", Folder, "--exit-with-stdin" }
                .Concat(password == null ? new string[0] : new[] { "--password", password }).Concat(line);
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            string ready = null;
            DataReceivedEventHandler collect = (s, e) =>
            {
                if (e.Data == null) return;
                lock (_output) _output.Add(e.Data);
                if (e.Data.StartsWith("ready")) Volatile.Write(ref ready, e.Data);
            };
            _process.OutputDataReceived += collect;
            _process.ErrorDataReceived += collect;
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var watch = Stopwatch.StartNew();
            while (Volatile.Read(ref ready) == null)
            {
                if (_process.HasExited || watch.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Stop();
                    throw new InvalidOperationException("The device stand-in did not get ready:\n" + string.Join("\n", Output));
                }
                Thread.Sleep(20);
            }
            return ready;
        }

        protected void Stop()
        {
            Kill(_process);
            _process = null;
        }

        /// <summary>Stops a started process by its id and releases it; nothing when it is null or already gone.</summary>
        public static void Kill(Process process)
        {
            if (process == null) return;
            try
            {
                Process.GetProcessById(process.Id).Kill();
                process.WaitForExit(5000);
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                // Already gone.
            }
            process.Dispose();
        }

        public virtual void Dispose()
        {
            Stop();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>DeviceSimulator.exe beside the tests, else in the repository's build output.</summary>
        private static string ExePath
        {
            get
            {
                var candidates = new List<string> { Path.Combine(AppContext.BaseDirectory, "DeviceSimulator.exe") };
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    candidates.AddRange(new[] { "Debug", "Release" }.Select(c => Path.Combine(dir.FullName, "stubs", "DeviceSimulator", "bin", c, "net48", "DeviceSimulator.exe")));
                return candidates.FirstOrDefault(File.Exists)
                       ?? throw new FileNotFoundException("Build stubs/DeviceSimulator first (dotnet build ReplicationUtility.sln).");
            }
        }
    }

    /// <summary>
    /// The stand-in on a free port of 127.0.0.1. As a class fixture it plays a device with the default settings;
    /// <see cref="Start"/> runs another one (e.g. with another name or a password): dispose it after use.
    /// </summary>
    public sealed class TcpDeviceFixture : DeviceStandIn
    {
        public TcpDeviceFixture() : this(DefaultName, DefaultVersion, null, 1) { }

        private TcpDeviceFixture(string name, string version, string password, byte address)
        {
            try
            {
                Port = int.Parse(Regex.Match(Start(name, version, password, address, "--port", "0"), @"tcp=127\.0\.0\.1:(\d+)").Groups[1].Value);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public int Port { get; }

        public static TcpDeviceFixture Start(string name = DefaultName, string version = DefaultVersion, string password = null, byte address = 1) =>
            new TcpDeviceFixture(name, version, password, address);
    }
}
