/*
 * Base for the device services; it gives each derived service the connection passed to its
 * constructor.
 */
using Jalmenex.MxProtocolCommon.Connections;

namespace Jalmenex.MxProtocolCommon.Services
{
    public abstract class MxService : IMxService
    {
        protected IModbusConnection _connection;

        public MxService(IModbusConnection connection)
        {
            _connection = connection;
        }
    }
}
