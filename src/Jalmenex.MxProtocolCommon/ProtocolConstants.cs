/*
 * Fixed device addresses and the protocol start time used by the services. ProtocolStartTime
 * builds a new DateTime with unspecified Kind on each read.
 */
using System;

namespace Jalmenex.MxProtocolCommon
{
    public static class ProtocolConstants
    {
        public static DateTime ProtocolStartTime => new DateTime(2000, 1, 1);
        public const int DeviceNameRegistry = 0xF000;
        public const int DeviceFirmwareVerRegistry = 0xF010;
        public const int DeviceFactoryNumberRegistry = 0xF084;
        public const int DeviceProtocolVerRegistry = 0xF030;
        public const ushort CurrentPrgAddress = 0xFFF0;
        public const ushort DefaultPrgAddress = 0xFFE0;
        public const ushort ArchiveIndexFileAddress = 0x4000;
        /// <summary>
        /// Archive files are read at this base plus the file index, cast to ushort.
        /// </summary>
        public const int ArchiveStartAddress = 0x1000;
        public const ushort FirmwareFileAddress = 0x90;
        public const ushort PasswordFileAddress = 0x10;
        public const ushort StatusFileAddress = 1;
    }
}
