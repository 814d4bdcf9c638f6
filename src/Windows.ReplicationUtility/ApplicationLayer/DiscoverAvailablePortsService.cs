/*
 * Lists the serial ports that WMI reports through the Win32_SerialPort class and stores one Port
 * per device in the given repository. Each Port pairs the device ID with a multi-line, localized
 * text built from the WMI Description, ProviderType and Status values. Each object's full MOF text
 * is also written to the console.
 */
using System.Management;
using ReplicationUtilite.DomainLayer;
using Windows.ReplicationUtility.Properties;

namespace Windows.ReplicationUtility.ApplicationLayer
{
    public sealed class DiscoverAvailablePortsService
    {
        public void Discover(IPortRepository portRepository)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
            using (var managementObjects = searcher.Get())
            foreach (ManagementBaseObject managementObject in managementObjects)
            using (managementObject)
            {
                string deviceId = managementObject["DeviceID"].ToString();
                portRepository.Store(new Port(deviceId, string.Format("{0}\r\n   {1} {2}\r\n   {3} {4}\r\n   {5} {6}\r\n   {7} {8}", Resources.SelectedPort, Resources.Name, deviceId, Resources.Description, managementObject["Description"], Resources.Type, managementObject["ProviderType"], Resources.Status, managementObject["Status"])));
                System.Console.WriteLine(managementObject.GetText(TextFormat.Mof));
            }
        }
    }
}
