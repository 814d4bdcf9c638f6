using Expressions;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer.Series200;

/// <summary>
/// Writes a parameter-protocol project: runs its communication commands in order over the open
/// port, showing progress; the first failing command ends the store.
/// </summary>
public sealed class StoreProjectToDeviceService
{
    private readonly IResourcesRepository _resourcesRepository;
    private readonly Device _device;
    private readonly IMainPresenter _mainPresenter;
    private readonly SynchronizationContext _synchronizationContext;

    /// <param name="synchronizationContext">Context the commands start on and progress is shown through.</param>
    public StoreProjectToDeviceService(IResourcesRepository resourcesRepository, Device device,
        IMainPresenter mainPresenter, SynchronizationContext synchronizationContext)
    {
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _mainPresenter = mainPresenter ?? throw new ArgumentNullException(nameof(mainPresenter));
        _synchronizationContext = synchronizationContext ?? throw new ArgumentNullException(nameof(synchronizationContext));
    }

    public async Task StoreByJalmenex(ITransmitter transmitter, CancellationToken token)
    {
        var commands = _resourcesRepository.GetCommunicationCommands().Cast<BaseAsyncCommunicationCommand>().ToList();
        await Post(() =>
        {
            _mainPresenter.ProgressMaxValue = commands.Count;
            _mainPresenter.ProgressCurrentValue = 0;
        });
        try
        {
            transmitter.OpenPort();
            for (var i = 0; i < commands.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                var command = commands[i];
                await StartOnContext(() => command.ExecuteAsync(transmitter, _device.Protocol, _device.Address));
                var done = i + 1;
                await Post(() => _mainPresenter.ProgressCurrentValue = done);
            }
        }
        finally
        {
            transmitter.ClosePort();
        }
    }

    /// <summary>
    /// Completes once the action has run on the context, so progress is shown in order.
    /// </summary>
    private Task Post(Action action) => StartOnContext(() =>
    {
        action();
        return Task.FromResult(0);
    });

    /// <summary>
    /// Starts the command with the context current, since a command may continue on it.
    /// </summary>
    private Task StartOnContext(Func<Task> start)
    {
        var started = new TaskCompletionSource<Task>();
        _synchronizationContext.Post(_ =>
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            try
            {
                started.SetResult(start());
            }
            catch (Exception exception)
            {
                started.SetException(exception);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }, null);
        return started.Task.Unwrap();
    }
}
