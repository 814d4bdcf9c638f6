/*
 * Uploads a firmware image to the device as a file at FirmwareFileAddress through the shared
 * connection, passing on the password, cancellation and progress reporting.
 */
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;

namespace Jalmenex.MxProtocolCommon.Services
{
    public sealed class FirmwareServiceVersion4 : MxService, IMxFirmwareService
    {
        // ReSharper disable once InconsistentNaming    
        const int FileTimeout = 20000;
        
        public FirmwareServiceVersion4(IModbusConnection connection) : base(connection) { }

        public Task WriteFirmware(IModbusMaster master, byte[] firmwareFile, string password = null, CancellationToken token = default, System.Action<int> progressReporter = null)
        {
            // Both timeouts on the master's transport are raised to 20000 before the write. They
            // stay set afterwards, so later calls on the same master keep them.
            master.Transport.WriteTimeout = FileTimeout;
            master.Transport.ReadTimeout = FileTimeout;
            return _connection.WriteFile(firmwareFile, master,
#pragma warning disable CS0618 // Тип или член устарел
                                         ProtocolConstants.FirmwareFileAddress,
#pragma warning restore CS0618 // Тип или член устарел
                                         password, token, progressReporter);

        }
    }
}
