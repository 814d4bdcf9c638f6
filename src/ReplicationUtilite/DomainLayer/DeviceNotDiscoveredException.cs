/*
 * Exception type carrying no extra state, with the standard constructors: none, message, message
 * with inner exception, and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ReplicationUtilite.DomainLayer
{
    [Serializable]
    public class DeviceNotDiscoveredException : Exception
    {
        public DeviceNotDiscoveredException() {}
        public DeviceNotDiscoveredException(string message) : base(message) { }

        public DeviceNotDiscoveredException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Rebuilds the exception from serialized data; the base restores the message and inner
        /// exception.
        /// </summary>
        protected DeviceNotDiscoveredException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
