/*
 * A true/false test on an entity; the contravariant T lets a base-type specification serve derived
 * types.
 */
namespace ReplicationUtilite.DomainLayer;

public interface ISpecification<in T>
{
    bool IsSatisfied(T entity);
}
