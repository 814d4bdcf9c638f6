/*
 * Keeps ports in memory, keyed by name.
 */
using System.Collections.Generic;
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.InfrastructureLayer.Adapters
{
    public sealed class PortRepository : IPortRepository
    {
        private readonly Dictionary<string, Port> _ports = new Dictionary<string, Port>();

        public void Store(Port port)
        {
            // A port with a name already stored replaces the earlier entry.
            _ports[port.Name] = port;
        }

        public IEnumerable<Port> GetAll()
        {
            // Returns the dictionary's live value collection, so it reflects later calls to Store.
            return _ports.Values;
        }

        public Port GetByName(string name)
        {
            Port port;
            // An unknown name gives null rather than an exception.
            return _ports.TryGetValue(name, out port) ? port : null;
        }
    }
}
