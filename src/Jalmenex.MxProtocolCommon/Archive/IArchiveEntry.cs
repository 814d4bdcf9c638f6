using System;
using System.Collections.Generic;

namespace Jalmenex.MxProtocolCommon.Archive
{
    public interface IArchiveEntry
    {
        DateTime DateTime { get; }
        string Status { get; }
        /// <summary>
        /// Value bytes, low byte first.
        /// </summary>
        IEnumerable<byte> Value { get; }
        string EventCode { get; }
    }
}
