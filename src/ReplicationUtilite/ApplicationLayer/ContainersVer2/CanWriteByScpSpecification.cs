using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Files go by SCP when the project says the device takes them so and the device is on Ethernet.
/// </summary>
public sealed class CanWriteByScpSpecification : ISpecification<Device>
{
    private readonly IResourcesRepository _resourcesRepository;

    public CanWriteByScpSpecification(IResourcesRepository resourcesRepository)
    {
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
    }

    public bool IsSatisfied(Device entity)
    {
        return _resourcesRepository.GetIsScpSupported() && entity.ConnectionType == ConnectionType.Ethernet;
    }
}
