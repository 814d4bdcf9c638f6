/*
 * Reads device information through a master; an optional dictionary supplies display names for the
 * additional parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Modbus.Device;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IMxDeviceInfoService : IMxService
    {
        Task<IDeviceInfo> ReadInformation(IModbusMaster master, string password = null, IDictionary<string, string> additionalParamsLocalization = null);
    }
}
