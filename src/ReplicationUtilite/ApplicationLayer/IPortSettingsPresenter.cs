namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Интерфейс для работы с представлением вкладки настроек порта/хоста.
/// </summary>
public interface IPortSettingsPresenter
{
    string DeviceState { get; set; }

    string ConnectingError { get; set; }
    
    string PortName { get; }

    bool IsPasswordAccess { get; set; }
    string Password { get; }
    
    /// <summary>
    /// Settable message text; Error is exposed separately as read-only.
    /// </summary>
    string? ErrorMessage { get; set; }
    
    string? Error { get; }

    void UpdatePortDescription(string errorMessage);
    
    bool ContainsPortSettingsErrors();
}
