using Expressions;

namespace ReplicationUtilite;

/// <summary>
/// Интерфейс репозитория ресурсов приложения.
/// </summary>
public interface IResourcesRepository
{
    /// <summary>
    /// Получить поток данных обновления ПО устройства.
    /// </summary>
    /// <returns>Поток данных ПО устройства.</returns>
    public Stream GetFirmwareStream();

    /// <summary>
    /// Получить адрес обновления ПО устройства.
    /// </summary>
    /// <returns>Адрес прошивки</returns>
    public ushort? GetFirmwareAddress();

    /// <summary>
    /// Получить байтовое представление пользовательской программы.
    /// </summary>
    /// <returns>Байтовый массив ПП.</returns>
    public byte[] GetUserProgramStream();
    
    /// <summary>
    /// Получить версию модуля загрузки прошивок устройства.
    /// </summary>
    /// <returns> Номер версии модуля. </returns>
    public ushort GetLoaderDeviceVersion();
    
    /// <summary>
    /// Получить версию модуля загрузки прошивок СП-ПЛК.
    /// </summary>
    /// <returns> Номер версии модуля. </returns>
    public ushort GetLoaderVersion();
    
        /// <summary>
        /// Получить имя манифеста из ресурсов.
        /// </summary>
        /// <returns>Имя узла дерева манифеста. </returns>
        public string GetDeviceName(); 
    
    /// <summary>
    /// Получить строковое представление версии ПО из командный строки.
    /// </summary>
    public string GetFirmwareVersion();

    /// <summary>
    /// Получить строковое обозначение устройства.
    /// </summary>
    /// <returns> Версия ПО устройства. </returns>
    public string GetDevValue();
    
    /// <summary>
    /// Получить содержимое XML-файла.
    /// </summary>
    public Stream GetAlgorithmDescription();

    /// <summary>
    /// Получить версию устройства.
    /// </summary>
    /// <returns> Версия устройства. </returns>
    public int GetDeviceContainersVersion();
    
    /// <summary>
    /// Узнать о наличии в приложении драйвера для загрузки прошивок в ПЛК по SCP.
    /// </summary>
    /// <returns>Способ загрузки прошивок в ПЛК.</returns>
    public bool GetIsScpSupported();

    /// <summary>
    /// Получить пароль из файла конфигурации.
    /// </summary>
    /// <returns>Значение из файла конфигурации.</returns>
    public string GetPassword();

    /// <summary>
    /// Сохранить пароль.
    /// </summary>
    /// <param name="password">Сохраняемый пароль.</param>
    public void StorePassword(string password);

    /// <summary>
    /// Получить кодовую страницу.
    /// </summary>
    public int GetCodePage();

    /// <summary>
    /// Получить дополнительные файлы.
    /// </summary>
    public IEnumerable<AdditionalFile> GetAdditionalResourceFiles();

    /// <summary>
    /// Получить ассеты.
    /// </summary>
    public IEnumerable<BaseCommunicationCommand> GetCommunicationCommands();
}
