using System.IO.Ports;
using ReplicationUtilite.Factories;

namespace ReplicationUtilite.Infrastructure.Details;

/// <summary>
/// A way the program runs (the wizard or silent mode) over the shared port, device and project.
/// </summary>
public abstract class BaseStartUp : IDisposable
{
    protected readonly SerialPort _serialPort;
    protected readonly Device _device;
    protected readonly TransmitterLazySingleton _transmitterSingleton;
    protected readonly IResourcesRepository _resourceLoader;

    protected BaseStartUp(SerialPort serialPort, Device device, TransmitterLazySingleton transmitterSingleton,
        IResourcesRepository resourceLoader)
    {
        _serialPort = serialPort;
        _device = device;
        _transmitterSingleton = transmitterSingleton;
        _resourceLoader = resourceLoader;
    }

    public abstract void Run();

    public void Dispose()
    {
        DisposeObjects();
    }

    protected virtual void DisposeObjects()
    {
    }
}
