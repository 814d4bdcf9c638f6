/*
 * Immutable named parameter value with a quality string. The constructor rejects null for any of
 * the three, and the class constraint on T is what lets Value be checked for null.
 */
using System;

namespace Jalmenex.MxProtocolCommon.Services
{
    internal class DeviceParameterInfo<T> : IDeviceParameterInfo<T> where T : class
    {
        public DeviceParameterInfo(string name, T value, string quality)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value ?? throw new ArgumentNullException(nameof(value));
            Quality = quality ?? throw new ArgumentNullException(nameof(quality));
        }

        public string Name { get; }
        public T Value { get; }
        public string Quality { get; }
    }
}
