/*
 * A device time: a date and time with a time zone.
 */
using System;

namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IMxTime
    {
        DateTime DateTime { get; }
        TimeZoneInfo TimeZoneOffset { get; }
    }
}
