namespace Expressions
{
    /// <summary>
    /// Константы для описания алгоритма
    /// </summary>
    public class Constants
    {
        #region Resources

        /// <summary>
        /// Имя потока контейнеров
        /// </summary>
        public const string FramesStreamResourceName = "FramesStream";

        /// <summary>
        /// Имя потока контейнеров прошивки
        /// </summary>
        public const string FirmwareStreamResourceName = "FirmwareStream";

        /// <summary>
        /// Адрес памяти Flash, куда грузить прошивку
        /// </summary>
        public const string FirmwareAddressName = "FirmwareAddress";

        /// <summary>
        /// Имя потока данных параметров
        /// </summary>
        public const string ParametersResourceName = "Parameters";

        /// <summary>
        /// Информация о версии загрузчика
        /// </summary>
        public const string LoaderDeviceVersionName = "LoaderDeviceVersion";

        /// <summary>
        /// Информация о версии загрузчика
        /// </summary>
        public const string LoaderVersionName = "LoaderVersion";

        /// <summary>
        /// Информация о версии прошивки
        /// </summary>
        public const string FirmwareVersionName = "FirmwareVersion";

        /// <summary>
        /// Имя устройства
        /// </summary>
        public const string DeviceName = "DeviceName";

        /// <summary>
        /// Тип (сигнатура) устройства
        /// </summary>
        public const string DevTagValue = "DevTagValue";

        /// <summary>
        /// Имя описания алгоритма
        /// </summary>
        public const string AlgorithmDescriptionResourceName = "AlgorithmDescription";
        
        /// <summary>
        /// Имя потока данных внешних ресурсов
        /// </summary>
        public const string ExternalResourcesFileName = "external.resources";

        /// <summary>
        /// Строка версии контейнеров
        /// </summary>
        public const string ContainersVersion = "ContainersVersion";

        /// <summary>
        /// Кодовая страница для данного контроллера
        /// </summary>
        public const string CodePage = "CodePage";

        /// <summary>
        /// Автоматическое добавление файлов на выполнение (*.am41)
        /// </summary>
        public const string AdditionalFiles = "AdditionalFiles";

        /// <summary>
        /// Конфигурация устройства поддерживает протокол SCP
        /// </summary>
        public const string IsScpProtocolSupported = "IsScpProtocolSupported";

        #endregion
    }
}
