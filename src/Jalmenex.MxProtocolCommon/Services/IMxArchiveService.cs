/*
 * Reads a device's archive records through a Modbus master; here the password defaults to an empty
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Archive;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IMxArchiveService : IMxService
    {
        Task<IEnumerable<IArchiveEntry>> ReadArchive(IModbusMaster master, string password = "");
    }
}
