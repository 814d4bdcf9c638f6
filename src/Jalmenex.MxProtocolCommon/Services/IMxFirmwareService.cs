/*
 * Writes a firmware image through a master, with optional password, cancellation and an int
 * progress callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IMxFirmwareService : IMxService
    {
        Task WriteFirmware(IModbusMaster master, byte[] firmwareFile, string password = null, CancellationToken token = default, Action<int> progressReporter = null);
    }
}
