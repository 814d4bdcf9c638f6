/*
 * Reads and sets a device's clock through a Modbus master, both asynchronously.
 */
using System.Threading.Tasks;
using Modbus.Device;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IMxTimeService : IMxService
    {
        Task<IMxTime> GetTime(IModbusMaster master);
        Task SetTime(IModbusMaster master, IMxTime time);
    }
}
