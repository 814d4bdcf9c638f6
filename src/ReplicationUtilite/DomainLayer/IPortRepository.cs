/*
 * Declares storing Port objects and fetching all of them or one by name.
 */
using System.Collections.Generic;

namespace ReplicationUtilite.DomainLayer;

public interface IPortRepository
{
    void Store(Port port);

    IEnumerable<Port> GetAll();

    Port GetByName(string name);
}
