/*
 * Keeps one process-wide list of event handlers and calls them when an event is raised.
 * RegisterHandler adds a handler and returns a disposable that removes that same delegate. Raise
 * picks out the handlers whose delegate type fits the event type and calls them in turn. Because
 * the list is static, handlers stay registered until their remover is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReplicationUtilite.DomainLayer.Jalmenex.General
{
    public static class DomainEvents
    {
        /// <summary>
        /// Holds HandleDelegate&lt;T&gt; instances of several T, which is why the element type is
        /// the untyped Delegate.
        /// </summary>
        private static readonly List<Delegate> _actions = new List<Delegate>();

        public static DomainEventRegistrationRemover RegisterHandler<T>(HandleDelegate<T> action)
            where T : DomainEvent
        {
            // Inserting at the front means the handler registered last runs first when an event is
            // raised.
            _actions.Insert(0, action);

            return new DomainEventRegistrationRemover(() => _actions.Remove(action));
        }

        public static void Raise<T>(T @event) where T : DomainEvent
        {
            // HandleDelegate declares T as contravariant, so a handler registered for a base event
            // type also passes this filter and receives derived events.
            var actions = _actions.OfType<HandleDelegate<T>>();

            foreach (var action in actions)
            {
                action(@event);
            }
        }

        public sealed class DomainEventRegistrationRemover : IDisposable
        {
            private readonly Action _callOnDispose;

            internal DomainEventRegistrationRemover(Action callOnDispose)
            {
                if (callOnDispose == null)
                    throw new ArgumentNullException("callOnDispose");
                _callOnDispose = callOnDispose;
            }

            public void Dispose()
            {
                _callOnDispose();
            }
        }

        #region DomainEvents too coupled with domain layer. Hacked.

        /// <summary>
        /// Raise only matches handlers of this delegate type, so a handler must be registered
        /// through it to be called.
        /// </summary>
        public delegate void HandleDelegate<in T>(T @event) where T : DomainEvent;

        public delegate T ReplaceDelegate<T>(T @event) where T : DomainEvent;

        #endregion
    }
}
