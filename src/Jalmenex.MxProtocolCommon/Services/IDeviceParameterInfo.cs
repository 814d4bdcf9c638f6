/*
 * One named device parameter with its value of type T and quality text.
 */
namespace Jalmenex.MxProtocolCommon.Services
{
    public interface IDeviceParameterInfo<T>
    {
        string Name { get; }
        T Value { get; }
        string Quality { get; }
    }
}
