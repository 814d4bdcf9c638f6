/*
 * Base type for events sent through DomainEvents, plus one event with no payload.
 */
namespace ReplicationUtilite.DomainLayer
{
    public abstract class DomainEvent {}

    public class TcpConnectionSettingsChangedEvent : DomainEvent {}
}
