/*
 * Checks that waiting for a device which never accepts a connection gives up with
 * CommunicationWithDeviceWasLostException after a fixed number of attempts. A counting delay
 * replaces real pauses, so the test runs without waiting and can count the pauses taken between
 * attempts.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Infrastructure.Details;
using Xunit;

namespace ReplicationUtility.Tests.Part004
{
    public class WaitForDeviceTests
    {
        /// <summary>
        /// Counts calls instead of waiting and completes at once. Interlocked keeps the count exact
        /// if calls overlap.
        /// </summary>
        private sealed class CountingDelay : ITaskDelayService
        {
            public int Count;

            public Task Delay(int ms, CancellationToken token)
            {
                Interlocked.Increment(ref Count);
                return Task.FromResult(0);
            }
        }

        [Fact]
        public async Task WaitingForADeviceThatNeverAnswersRunsOutOfAttempts()
        {
            // A port nobody listens on: every connection attempt is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 lets the OS pick a free port, and stopping the listener leaves that
            // port closed, so connects to it are refused.
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var device = new Device(16) { ConnectionType = ConnectionType.Ethernet, IpAddress = "127.0.0.1", IpPort = port };
            var delay = new CountingDelay();
            var service = new WaitForDeviceService(new ReadDeviceIdentificationService(),
                new ModbusMasterFactory(new SerialPort()), delay);

            var error = await Assert.ThrowsAsync<CommunicationWithDeviceWasLostException>(() =>
                service.Wait(new ModbusConnection(1, new MxDesCrypter()), device, CancellationToken.None, 10_000));

            // The expected message is the DeviceWasLost text formatted with 10.
            Assert.Equal(string.Format(FakeProject.Text("DeviceWasLost"), 10), error.Message);
            // Three tries with a pause between each two.
            Assert.Equal(2, delay.Count);
        }
    }
}
