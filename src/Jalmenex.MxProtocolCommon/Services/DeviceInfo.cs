/*
 * Immutable holder for a device's description: main parameters with string values and additional
 * parameters with raw byte values. Both sequences must be non-null and are kept as given, not
 * copied.
 */
using System;
using System.Collections.Generic;

namespace Jalmenex.MxProtocolCommon.Services
{
    internal class DeviceInfo : IDeviceInfo
    {
        public DeviceInfo(IEnumerable<IDeviceParameterInfo<string>> mainParameters,
            IEnumerable<IDeviceParameterInfo<IEnumerable<byte>>> additionalParameters)
        {
            MainParameters = mainParameters ?? throw new ArgumentNullException(nameof(mainParameters));
            AdditionalParameters = additionalParameters ?? throw new ArgumentNullException(nameof(additionalParameters));
        }

        public IEnumerable<IDeviceParameterInfo<string>> MainParameters { get; }
        public IEnumerable<IDeviceParameterInfo<IEnumerable<byte>>> AdditionalParameters { get; }
    }
}
