using System.Runtime.CompilerServices;

// The tests drive the wizard's view models and pages, which are internal.
[assembly: InternalsVisibleTo("ReplicationUtility.Tests")]
