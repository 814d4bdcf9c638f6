// Test fixture for the serial line: a pty pair made by socat, whose end "COM3" (a link in the test process's
// current directory, the relative name Mono's SerialPort opens there) is for the code under test and whose other
// end carries the device stand-in. Opening COM3 with SerialPort needs stubs/ptyshim/libptyshim.so preloaded into
// the test run (LD_PRELOAD); the stand-in reads its end as a plain file and needs no shim.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ReplicationUtility.Tests.Fixtures
{
    /// <summary>Tests on COM3 join this collection, so they never run at the same time.</summary>
    [CollectionDefinition(Name)]
    public sealed class SerialLineCollection : ICollectionFixture<SerialLineFixture>
    {
        public const string Name = "Serial line";
    }

    public sealed class SerialLineFixture : DeviceStandIn
    {
        public const string PortName = "COM3";

        private readonly string _lineFolder = Path.Combine(Path.GetTempPath(), "serial-line-" + Guid.NewGuid().ToString("N"));
        private readonly string _comPath = Path.Combine(Directory.GetCurrentDirectory(), PortName);
        private Process _socat;

        public SerialLineFixture()
        {
            Directory.CreateDirectory(_lineFolder);
            DevicePath = Path.Combine(_lineFolder, "DEVICE");
            try
            {
                if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("libptyshim", StringComparison.Ordinal) < 0)
                    throw new InvalidOperationException("Serial tests need the pty shim: build stubs/ptyshim/libptyshim.so and run " +
                                                        "LD_PRELOAD=$PWD/stubs/ptyshim/libptyshim.so xvfb-run -a dotnet test ReplicationUtility.sln");
                File.Delete(_comPath); // a link left by a killed run
                _socat = Process.Start(new ProcessStartInfo("socat", $"pty,link={_comPath},raw,echo=0 pty,link={DevicePath},raw,echo=0")
                {
                    UseShellExecute = false, RedirectStandardError = true
                });
                var watch = Stopwatch.StartNew();
                while (!(File.Exists(_comPath) && File.Exists(DevicePath)))
                {
                    if (_socat.HasExited || watch.Elapsed > TimeSpan.FromSeconds(10))
                        throw new InvalidOperationException("socat made no pty pair: " + _socat.StandardError.ReadToEnd());
                    Thread.Sleep(20);
                }
                Start(DefaultName, DefaultVersion, null, 1, "--serial", DevicePath);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>The stand-in's end of the line.</summary>
        public string DevicePath { get; }

        /// <summary>
        /// Runs the stand-in on the line with other settings (its files stay); disposing the result brings back the
        /// defaults: <c>using (line.Restart(password: "secret")) { ... }</c>.
        /// </summary>
        public IDisposable Restart(string name = DefaultName, string version = DefaultVersion, string password = null, byte address = 1)
        {
            Stop();
            Start(name, version, password, address, "--serial", DevicePath);
            return new Defaults(this);
        }

        public override void Dispose()
        {
            base.Dispose();
            Kill(_socat);
            _socat = null;
            File.Delete(_comPath);
            try { Directory.Delete(_lineFolder, true); } catch (IOException) { }
        }

        private sealed class Defaults : IDisposable
        {
            private SerialLineFixture _line;

            public Defaults(SerialLineFixture line) => _line = line;

            public void Dispose()
            {
                _line?.Restart();
                _line = null;
            }
        }
    }
}
