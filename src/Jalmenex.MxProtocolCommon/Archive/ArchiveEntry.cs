/*
 * An archive record holding the timestamp, status, value bytes and event code as the constructor
 * receives them. The value sequence is stored as the reference passed in, without checks.
 */
using System;
using System.Collections.Generic;

namespace Jalmenex.MxProtocolCommon.Archive
{
    public class ArchiveEntry : IArchiveEntry
    {
        public ArchiveEntry(DateTime dateTime, string status, IEnumerable<byte> value, string eventCode)
        {
            DateTime = dateTime;
            Status = status;
            Value = value;
            EventCode = eventCode;
        }

        public DateTime DateTime { get; }
        public string Status { get; }
        public IEnumerable<byte> Value { get; }
        public string EventCode { get; }
    }
}
