namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Драйвер подключения по SCP.
/// </summary>
public interface IScpConnection
{
    /// <summary>
    /// Запись файла в ПЛК
    /// </summary>
    /// <param name="fileName">Имя записываемого на диск контроллера файла</param>
    /// <param name="fileStream">Поток записываемого на контроллер файла </param>
    /// <param name="targetFolder">Куда будет записываться файл</param>
    /// <param name="host">Хост</param>
    /// <param name="port">Порт</param>
    /// <param name="username">Имя пользователя</param>
    /// <param name="password">Пароль</param>
    /// <param name="cancellationToken">Токен отмены.</param>
    /// <param name="onUploading">Действие, при записе каждой порции данных в файл</param>
    Task WriteFile(string fileName, Stream fileStream, string targetFolder, string host, int port, string username,
        string password,
        CancellationToken cancellationToken, Action<long>? onUploading = null);
}
