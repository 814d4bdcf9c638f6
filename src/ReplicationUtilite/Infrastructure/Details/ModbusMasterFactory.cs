/*
 * Builds a Modbus master for the device's connection type. Over a serial line it reuses the shared
 * SerialPort and does not open it itself. Over Ethernet it connects a new TcpClient to the
 * device's IP address and port, and it closes that client on any connection failure.
 */
using System.IO.Ports;
using System.Net.Sockets;
using Modbus.Device;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.Infrastructure.Details;

/// <summary>
/// Serial: an RTU master on the shared port. Ethernet: a TCP master connected to the device's address.
/// </summary>
public sealed class ModbusMasterFactory : IModbusMasterFactory
{
    private readonly SerialPort _serialPort;

    public ModbusMasterFactory(SerialPort serialPort)
    {
        _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
    }

    public async Task<IModbusMaster> CreateByDevice(Device device, CancellationToken token)
    {
        switch (device.ConnectionType)
        {
            case ConnectionType.SerialPort:
                return ModbusSerialMaster.CreateRtu(_serialPort);

            case ConnectionType.Ethernet:
                // Checked before the client is created, so an already cancelled token allocates
                // nothing.
                token.ThrowIfCancellationRequested();
                var client = new TcpClient();
                try
                {
                    // Closing the client is the only way to stop a pending connect.
                    using (token.Register(client.Close))
                        await client.ConnectAsync(device.IpAddress, device.IpPort);
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    // A cancelled connect fails with whatever error closing the socket causes;
                    // this replaces that error with an OperationCanceledException tied to the
                    // token.
                    client.Close();
                    throw new OperationCanceledException(token);
                }
                catch (Exception)
                {
                    // Any other connect failure closes the client and rethrows the original
                    // exception.
                    client.Close();
                    throw;
                }

                // On success the client stays open and is used by the returned master.
                return ModbusIpMaster.CreateIp(client);

            default:
                // Any other connection type is refused.
                throw new NotSupportedException();
        }
    }
}
