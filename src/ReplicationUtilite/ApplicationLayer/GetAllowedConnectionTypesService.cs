using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// The connection types a device of the project's containers version can be reached by, in the
/// order the port settings list shows them.
/// </summary>
public sealed class GetAllowedConnectionTypesService
{
    private readonly IResourcesRepository _resourcesRepository;

    public GetAllowedConnectionTypesService(IResourcesRepository resourcesRepository)
    {
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
    }

    public IEnumerable<ConnectionType> GetByContainersVersion()
    {
        switch (_resourcesRepository.GetDeviceContainersVersion())
        {
            case 0:
            case 1:
                return new[] { ConnectionType.SerialPort };
            case 2:
                return new[] { ConnectionType.SerialPort, ConnectionType.Ethernet };
            default:
                throw new NotSupportedException();
        }
    }
}
