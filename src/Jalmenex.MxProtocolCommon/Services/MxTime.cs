/*
 * Pairs a date and time with a time zone, falling back to UTC when none is given.
 */
using System;

namespace Jalmenex.MxProtocolCommon.Services
{
    public class MxTime : IMxTime
    {
        public MxTime(DateTime dateTime, TimeZoneInfo timeZoneOffset = null)
        {
            DateTime = dateTime;
            TimeZoneOffset = timeZoneOffset ?? TimeZoneInfo.Utc;
        }

        public DateTime DateTime { get; }

        public TimeZoneInfo TimeZoneOffset { get; }

    }
}
