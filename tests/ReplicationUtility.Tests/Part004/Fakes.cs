/*
 * In-memory test doubles for the services of 004. FakeProject serves a packaged project from
 * public fields that tests change before use. FakePresenter records what the services set on the
 * main form and on the port settings page. ShortDelay turns every delay into 20 ms. Polling wires
 * StartPollingDeviceService to these doubles over a serial port, lets it run until the presenter's
 * Next button is on or about 10 s have passed, and then cancels it and awaits the end of the loop.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Expressions;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.Infrastructure.Details;
using TransportLevel;

namespace ReplicationUtility.Tests.Part004
{
    /// <summary>
    /// A packaged project held in memory (the program reads it from its resources).
    /// </summary>
    internal sealed class FakeProject : IResourcesRepository
    {
        /// <summary>
        /// Version 2 is the one that allows both serial and Ethernet connections. DevValue serves
        /// as both the device name and the dev value.
        /// </summary>
        public int ContainersVersion = 2;
        public string DevValue = "MX-SIM";
        public string FirmwareVersion = "1.0";
        public byte[] Firmware = { 1, 2, 3 };
        public byte[] UserProgram = { 4, 5, 6 };
        public List<AdditionalFile> AdditionalFiles = new List<AdditionalFile>();
        public List<BaseCommunicationCommand> Commands = new List<BaseCommunicationCommand>();
        /// <summary>
        /// The password starts empty, and StorePassword overwrites it, which is how a password=
        /// argument shows up in tests.
        /// </summary>
        public string Password = string.Empty;

        /// <summary>A text of 004's resources, as its services put it in their messages.</summary>
        public static string Text(string name) =>
            new ResourceManager("ReplicationUtilite.Properties.Resources", typeof(Device).Assembly).GetString(name);

        /// <summary>
        /// A new stream is made on each call, so every reader starts at position 0.
        /// </summary>
        public Stream GetFirmwareStream() => new MemoryStream(Firmware);
        /// <summary>
        /// Returns null, meaning no firmware address.
        /// </summary>
        public ushort? GetFirmwareAddress() => null;
        public byte[] GetUserProgramStream() => UserProgram;
        public ushort GetLoaderDeviceVersion() => 0;
        public ushort GetLoaderVersion() => 0;
        public string GetDeviceName() => DevValue;
        public string GetFirmwareVersion() => FirmwareVersion;
        public string GetDevValue() => DevValue;
        public Stream GetAlgorithmDescription() => null;
        public int GetDeviceContainersVersion() => ContainersVersion;
        public bool GetIsScpSupported() => false;
        public string GetPassword() => Password;
        public void StorePassword(string password) => Password = password;
        public int GetCodePage() => 1251;
        public IEnumerable<AdditionalFile> GetAdditionalResourceFiles() => AdditionalFiles;
        public IEnumerable<BaseCommunicationCommand> GetCommunicationCommands() => Commands;
    }

    /// <summary>
    /// The wizard's main form and port settings page, as the services see them.
    /// </summary>
    internal sealed class FakePresenter : IMainPresenter, IPortSettingsPresenter
    {
        private int _progress;

        public readonly List<int> Progress = new List<int>();

        public bool NextButtonEnabled { get; set; }

        public int ProgressCurrentValue
        {
            get => _progress;
            // The setter stores the value and appends it to Progress under the lock that tests
            // take when they read the list.
            set { lock (Progress) Progress.Add(_progress = value); }
        }

        public int ProgressMaxValue { get; set; }
        public bool FinishButtonEnabled { get; set; }
        public string DeviceState { get; set; }
        public string ConnectingError { get; set; }
        public string PortName { get; set; }
        public bool IsPasswordAccess { get; set; }
        public string Password { get; set; } = string.Empty;
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Returns no object-level validation error, and ContainsPortSettingsErrors never reports
        /// one.
        /// </summary>
        public string Error => null;
        public void UpdatePortDescription(string errorMessage) { }
        public bool ContainsPortSettingsErrors() => false;
    }

    internal sealed class ShortDelay : ITaskDelayService, IDelayTimer
    {
        /// <summary>
        /// The requested length is ignored, so every delay lasts 20 ms but still ends early, as
        /// cancelled, when the token is cancelled.
        /// </summary>
        public Task Delay(int ms, CancellationToken token) => Task.Delay(20, token);
    }

    internal static class Polling
    {
        /// <summary>
        /// Polls the device as the port settings page does until Next is enabled (at most 10 s), then stops.
        /// </summary>
        public static async Task UntilNextEnabled(FakeProject project, FakePresenter presenter, Device device,
            SerialPort serialPort)
        {
            // Built from the same parts the port settings page uses, with the fakes in place of
            // the project, the page and the delays.
            var service = new StartPollingDeviceService(new TransmitterAgent(new RequestResponseCommunication(serialPort)),
                serialPort, new VerifyDeviceService(project, new ReadDeviceIdentificationService(),
                    new ReadJalmenexDeviceIdentificationService()), presenter, project,
                new ModbusMasterFactory(serialPort), new ShortDelay());
            using (var cancellation = new CancellationTokenSource())
            {
                var polling = service.Start(device, presenter, cancellation.Token);
                // At most 500 checks of 20 ms each, which is about 10 s.
                for (var i = 0; i < 500 && !presenter.NextButtonEnabled; i++) await Task.Delay(20);
                // The loop is cancelled and then awaited, so it has finished before the token
                // source is disposed, and any failure in it surfaces here.
                cancellation.Cancel();
                await polling;
            }
        }
    }
}
