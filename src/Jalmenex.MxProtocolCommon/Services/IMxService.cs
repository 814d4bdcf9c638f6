namespace Jalmenex.MxProtocolCommon.Services
{
    /// <summary>
    /// A service working through a device's Modbus connection
    /// </summary>
    public interface IMxService
    {
    }
}
