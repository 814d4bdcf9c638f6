/*
 * Exception type for device version errors, providing the standard exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace ReplicationUtilite.ApplicationLayer
{
    [Serializable]
    public class DeviceVersionException : Exception
    {
        public DeviceVersionException() { }
        public DeviceVersionException(string message) : base(message) { }
        public DeviceVersionException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor, needed with the Serializable attribute so instances can be
        /// restored from serialized data.
        /// </summary>
        protected DeviceVersionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
