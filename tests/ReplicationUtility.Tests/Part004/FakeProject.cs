using System.Collections.Generic;
using System.IO;
using System.Resources;
using Expressions;
using ReplicationUtilite;

namespace ReplicationUtility.Tests.Part004
{
    /// <summary>
    /// A packaged project held in memory (the program reads it from its resources).
    /// </summary>
    internal sealed class FakeProject : IResourcesRepository
    {
        public int ContainersVersion = 2;
        public string DevValue = "MX-SIM";
        public string FirmwareVersion = "1.0";
        public byte[] Firmware = { 1, 2, 3 };
        public byte[] UserProgram = { 4, 5, 6 };
        public List<AdditionalFile> AdditionalFiles = new List<AdditionalFile>();
        public List<BaseCommunicationCommand> Commands = new List<BaseCommunicationCommand>();
        public string Password = string.Empty;

        /// <summary>A text of 004's resources, as its services put it in their messages.</summary>
        public static string Text(string name) =>
            new ResourceManager("ReplicationUtilite.Properties.Resources", typeof(Device).Assembly).GetString(name);

        public Stream GetFirmwareStream() => new MemoryStream(Firmware);
        public ushort? GetFirmwareAddress() => null;
        public byte[] GetUserProgramStream() => UserProgram;
        public ushort GetLoaderDeviceVersion() => 0;
        public ushort GetLoaderVersion() => 0;
        public string GetDeviceName() => DevValue;
        public string GetFirmwareVersion() => FirmwareVersion;
        public string GetDevValue() => DevValue;
        public Stream GetAlgorithmDescription() => null;
        public int GetDeviceContainersVersion() => ContainersVersion;
        public bool GetIsScpSupported() => false;
        public string GetPassword() => Password;
        public void StorePassword(string password) => Password = password;
        public int GetCodePage() => 1251;
        public IEnumerable<AdditionalFile> GetAdditionalResourceFiles() => AdditionalFiles;
        public IEnumerable<BaseCommunicationCommand> GetCommunicationCommands() => Commands;
    }
}
