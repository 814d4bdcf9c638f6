/*
 * Device information as named text parameters plus additional parameters carried as raw bytes.
 */
using System.Collections.Generic;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IDeviceInfo
    {
        IEnumerable<IDeviceParameterInfo<string>> MainParameters { get; }
        IEnumerable<IDeviceParameterInfo<IEnumerable<byte>>> AdditionalParameters { get; }
    }
}
