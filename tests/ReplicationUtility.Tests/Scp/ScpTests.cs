/*
 * Checks writing to a device over SCP against the local SSH server from SshServerFixture. One test
 * runs the built program in silent mode under mono against a TCP fixture reporting version 0.9,
 * then checks the files that appear in the SSH account's home. The other test swaps in a fake SCP
 * connection that fails a set number of times, to check retries and the lost-device error. Both
 * read the payload through the program's ResourcesRepository from the source tree's Payloads
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtility.Tests.Fixtures;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Xunit;

namespace ReplicationUtility.Tests.Scp
{
    public class ScpTests : IClassFixture<SshServerFixture>
    {
        /// <summary>
        /// The name of a file the silent run must upload in addition to the fixed names and the
        /// payload's extra files.
        /// </summary>
        private const string RebootFile = "Файл удалённой перезагрузки";

        /// <summary>The SCP sample payload, read by the program's own repository.</summary>
        private static ResourcesRepository ScpPayload()
        {
            // Walks up from the test output folder until the source project folder appears. If it
            // never does, dir becomes null and the loop throws.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Windows.ReplicationUtility"))) dir = dir.Parent;
            // Reads the scp.resources file in that folder, with no fallback resource set type.
            return new ResourcesRepository(ResourceManager.CreateFileBasedResourceManager("scp",
                Path.Combine(dir.FullName, "src", "Windows.ReplicationUtility", "Payloads"), null));
        }

        [Fact]
        public void SilentModeWritesTheProjectBySshToTheDevicesHome()
        {
            var payload = ScpPayload();
            var files = new[] { "Command.file", "firmware.fw", "current.prg", RebootFile }
                .Concat(payload.GetAdditionalResourceFiles().Select(file => file.Name)).ToArray();
            // Old copies are deleted first, so the existence checks below pass only for files this
            // run wrote.
            foreach (var file in files) File.Delete(Path.Combine(SshServerFixture.Home, file));

            // The fixture reports version 0.9, and firmware.fw must be among the uploaded files.
            using (var standIn = TcpDeviceFixture.Start(version: "0.9"))
            {
                var exe = Path.Combine(AppContext.BaseDirectory, "scp", "ReplicationUtility.exe");
                var start = new ProcessStartInfo("mono", $"\"{exe}\" /silent ipAddress=127.0.0.1 ipPort={standIn.Port}")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                };
                using (var process = Process.Start(start))
                {
                    // Standard error is read asynchronously while standard output is read to its
                    // end, so neither pipe can fill up and block the child.
                    var errors = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    // The run gets up to two minutes, and on a non-zero exit code the collected
                    // stderr becomes the assertion message.
                    Assert.True(process.WaitForExit(120000));
                    Assert.True(process.ExitCode == 0, errors.Result);
                    Assert.Contains("progressValue=100", output);
                }
            }

            foreach (var file in files) Assert.True(File.Exists(Path.Combine(SshServerFixture.Home, file)), file);
            // Command.file must hold only the stop command.
            Assert.Equal("stopProgramm", File.ReadAllText(Path.Combine(SshServerFixture.Home, "Command.file")));
            Assert.Equal(payload.GetUserProgramStream(), File.ReadAllBytes(Path.Combine(SshServerFixture.Home, "current.prg")));
            using (var firmware = new MemoryStream())
            {
                payload.GetFirmwareStream().CopyTo(firmware);
                Assert.Equal(firmware.ToArray(), File.ReadAllBytes(Path.Combine(SshServerFixture.Home, "firmware.fw")));
            }
        }

        /// <summary>
        /// Fails the first Failures calls after reading one byte, then records each later stream's
        /// full text. It also asserts the password of every call.
        /// </summary>
        private sealed class FailingConnection : IScpConnection
        {
            public int Calls;
            public int Failures;
            public readonly List<string> Sent = new List<string>();

            public Task WriteFile(string fileName, Stream fileStream, string targetFolder, string host, int port, string username,
                string password, CancellationToken cancellationToken, Action<long> onUploading = null)
            {
                Assert.Equal("superkey", password);
                // Calls counts every attempt, failed or not.
                if (++Calls <= Failures)
                {
                    fileStream.ReadByte(); // the failure comes after the first byte has gone
                    return Task.FromException(new IOException("unreachable"));
                }
                Sent.Add(new StreamReader(fileStream).ReadToEnd());
                return Task.CompletedTask;
            }
        }

        private sealed class Presenter : IMainPresenter
        {
            public bool NextButtonEnabled { get; set; }
            public bool FinishButtonEnabled { get; set; }
            public int ProgressCurrentValue { get; set; }
            public int ProgressMaxValue { get; set; }
        }

        [Fact]
        public async Task AWriteIsRetriedTwiceThenTheDeviceCountsAsLost()
        {
            var retried = new FailingConnection { Failures = 2 };
            await new WriteFileByScpService(retried, ScpPayload()).WriteFirmware("", "127.0.0.1", new Presenter(), CancellationToken.None);
            // Calls 1 and 2 fail and call 3 succeeds, and the remaining successful calls are
            // further files: 5 calls in all, 3 of them sent.
            Assert.Equal(5, retried.Calls);
            Assert.Equal("stopProgramm", retried.Sent[0]); // the retry sends the whole file again

            var lost = new FailingConnection { Failures = int.MaxValue };
            var error = await Assert.ThrowsAsync<CommunicationWithDeviceWasLostException>(() =>
                new WriteFileByScpService(lost, ScpPayload()).WriteFirmware(null, "127.0.0.1", new Presenter(), CancellationToken.None));
            // With failures never ending, the write stops after 3 calls, one try and two retries,
            // and it wraps an IOException as the inner exception.
            Assert.Equal(3, lost.Calls);
            Assert.IsType<IOException>(error.InnerException);
        }
    }
}
