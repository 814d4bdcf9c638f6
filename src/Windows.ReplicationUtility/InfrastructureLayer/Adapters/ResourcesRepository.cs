/*
 * Reads project data embedded in a ResourceManager under fixed keys and returns it as raw bytes,
 * streams, lists deserialized with BinaryFormatter, or converted scalars. Each entry has its own
 * rule for a missing value: some give an empty result, null or zero, and others throw
 * InvalidOperationException with a localized message. The only state it holds is the password,
 * which is kept in memory from StorePassword for later GetPassword calls.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Collections.Generic;
    using System.Linq;
    using System.Resources;

    using Properties;
    using ReplicationUtilite;

    using Expressions;

    public sealed class ResourcesRepository : IResourcesRepository
    {
        private readonly ResourceManager _projectResourceManager;
        /// <summary>
        /// Null until StorePassword is called; GetPassword reports that as an empty string.
        /// </summary>
        private string _password;

        public ResourcesRepository(ResourceManager projectResourceManager)
        {
            _projectResourceManager = projectResourceManager;
        }

        public string GetPassword()
        {
            return _password ?? string.Empty;
        }

        public void StorePassword(string password)
        {
            _password = password;
        }

        public int GetCodePage()
        {
            // Convert.ToInt32 on a missing (null) resource returns 0 instead of throwing.
            return Convert.ToInt32(_projectResourceManager.GetObject(Constants.CodePage));
        }

        public IEnumerable<AdditionalFile> GetAdditionalResourceFiles()
        {
            var bytes = (byte[]) _projectResourceManager.GetObject(Constants.AdditionalFiles);
            if (bytes == null)
            {
                // Additional files are optional, unlike the commands, firmware and user program,
                // which throw when absent.
                return Enumerable.Empty<AdditionalFile>();
            }

            var binaryFormatter = new BinaryFormatter();

            using (var memoryStream = new MemoryStream(bytes))
            {
                // Deserialization finishes inside the using block, so the returned list does not
                // depend on the disposed stream; if the stored object is not an IList of this
                // type, the cast throws InvalidCastException.
                return (IList<AdditionalFile>) binaryFormatter.Deserialize(memoryStream);
            }
        }

        public IEnumerable<BaseCommunicationCommand> GetCommunicationCommands()
        {
            var bytes = (byte[]) _projectResourceManager.GetObject(Constants.ParametersResourceName);
            if (bytes == null)
            {
                throw new InvalidOperationException(Resources.String2);
            }

            var binaryFormatter = new BinaryFormatter();

            using (var memoryStream = new MemoryStream(bytes))
            {
                return (IList<BaseCommunicationCommand>) binaryFormatter.Deserialize(memoryStream);
            }
        }

        public Stream GetFirmwareStream()
        {
            var bytes = (byte[]) _projectResourceManager.GetObject(Constants.FirmwareStreamResourceName);
            if (bytes == null)
            {
                throw new InvalidOperationException(Resources.FirmwareResourceNotFound);
            }

            // Each call returns a new stream over the resource bytes, and disposing it is left to
            // the caller.
            return new MemoryStream(bytes);
        }

        public byte[] GetUserProgramStream()
        {
            var bytes = (byte[]) _projectResourceManager.GetObject(Constants.FramesStreamResourceName);
            if (bytes == null)
            {
                throw new InvalidOperationException(Resources.String1);
            }

            return bytes;
        }

        public UInt16 GetLoaderDeviceVersion()
        {
            // A missing version reads as 0 through Convert.ToUInt16(null); the same holds for
            // GetLoaderVersion.
            return Convert.ToUInt16(_projectResourceManager.GetObject(Constants.LoaderDeviceVersionName));
        }

        public UInt16 GetLoaderVersion()
        {
            return Convert.ToUInt16(_projectResourceManager.GetObject(Constants.LoaderVersionName));
        }

        public string GetDeviceName()
        {
            object deviceName = _projectResourceManager.GetObject(Constants.DeviceName);
            if (deviceName == null)
            {
                throw new InvalidOperationException(string.Format(Resources.ResourceNotDefined, Constants.DeviceName));
            }

            return deviceName.ToString();
        }

        public string GetFirmwareVersion()
        {
            object firmwareVersion = _projectResourceManager.GetObject(Constants.FirmwareVersionName);
            if (firmwareVersion == null)
            {
                throw new InvalidOperationException(string.Format(Resources.ResourceNotDefined, Constants.FirmwareVersionName));
            }

            return firmwareVersion.ToString();
        }

        public UInt16? GetFirmwareAddress()
        {
            object value = _projectResourceManager.GetObject(Constants.FirmwareAddressName);
            // Unlike the loader versions, a missing address stays distinguishable as null instead
            // of becoming 0.
            return value == null ? null : (UInt16?)Convert.ToUInt16(value);
        }

        public string GetDevValue()
        {
            object devValue = _projectResourceManager.GetObject(Constants.DevTagValue);
            if (devValue == null)
            {
                throw new InvalidOperationException(string.Format(Resources.ResourceNotDefined, Constants.DevTagValue));
            }

            return devValue.ToString();
        }

        public Stream GetAlgorithmDescription()
        {
            var bytes = (byte[]) _projectResourceManager.GetObject(Constants.AlgorithmDescriptionResourceName);
            // Optional: a missing description yields null, which HelloPage treats as nothing to
            // show.
            return bytes == null ? null : new MemoryStream(bytes);
        }

        public Int32 GetDeviceContainersVersion()
        {
            // A missing resource reads as 0, the same as the code page.
            return Convert.ToInt32(_projectResourceManager.GetObject(Constants.ContainersVersion));
        }

        public bool GetIsScpSupported()
        {
            // A missing resource means the project is written over Modbus; a present one may be a
            // flag or its text ("True"/"False").
            object value = _projectResourceManager.GetObject(Constants.IsScpProtocolSupported);
            return value != null && Convert.ToBoolean(value);
        }
    }
}
