/*
 * Names the kinds of device link; None is the enum's default zero value.
 */
namespace ReplicationUtilite.DomainLayer;

public enum ConnectionType { None, Ethernet, SerialPort }
