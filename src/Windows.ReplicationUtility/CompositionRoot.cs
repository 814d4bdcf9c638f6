/*
 * Builds the application's object graph and runs it. One serial port, at 9600 baud with a
 * one-second read timeout, is shared by a lazily created transmitter and by the chosen startup.
 * Start then runs that startup and disposes the port, the transmitter and the startup in that
 * order, even when Run throws.
 */
using System.Linq;
using System.IO.Ports;
using ReplicationUtilite;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Windows.ReplicationUtility.DomainLayer;
using ReplicationUtilite.Factories;
using ReplicationUtilite.Infrastructure.Details;
using Windows.ReplicationUtility.InfrastructureLayer.Details;

namespace Windows.ReplicationUtility
{
    public class CompositionRoot
    {
        public void Start(string[] arguments)
        {
            var serialPort = new SerialPort { ReadTimeout = 1000, BaudRate = 9600 };
            var transmitterLazySingleton = new TransmitterLazySingleton(serialPort);
            BaseStartUp startUp = GetStartUp(arguments, serialPort, transmitterLazySingleton);
            try
            {
                startUp.Run();
            }
            finally
            {
                serialPort.Dispose();
                transmitterLazySingleton.Dispose();
                startUp.Dispose();
            }
        }

        private static BaseStartUp GetStartUp(System.Collections.Generic.IEnumerable<string> commandArguments, SerialPort serialPort, TransmitterLazySingleton transmitterLazySingleton)
        {
            var device = new Device(16);
            var resourceLoader = new ResourcesRepository(new ProjectResourceManagerProxy());
            System.Collections.Generic.List<string> commandArgumentsList = commandArguments.ToList();
            // Any argument ending in "silent", in any case (for example "-silent" or "/SILENT"),
            // selects the silent startup, which also receives the full argument list.
            if (commandArgumentsList.Any(item => item.EndsWith("silent", System.StringComparison.InvariantCultureIgnoreCase)))
                return new SilentStartUp(serialPort, device, transmitterLazySingleton, resourceLoader, commandArgumentsList);
            return new DefaultStartUp(serialPort, device, transmitterLazySingleton, resourceLoader);
        }
    }
}
