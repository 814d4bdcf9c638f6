/*
 * Exposes a page's view model and lets the page be disposed.
 */
using System;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    public interface IPage : IDisposable
    {
        BasePageViewModel ViewModel { get; }
    }
}
