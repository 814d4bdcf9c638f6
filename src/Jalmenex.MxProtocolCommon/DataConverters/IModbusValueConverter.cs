namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Интерфейс для модбас конвертера
/// </summary>
public interface IModbusValueConverter<T> : IModbusValueConverter
{
    /// <summary>
    /// Конвертирует сырые данные модбаса в тип
    /// </summary>
    /// <param name="rawValue"> Сырые данные модбаса </param>
    /// <returns> Значение приведённое к типу </returns>
    T Convert(byte[] rawValue);
    /// <summary>
    /// Конвертирует данные в сырые данные модбаса
    /// </summary>
    /// <param name="value"> Данные </param>
    /// <returns> Сырые данные модбаса </returns>
    byte[] ConvertBack(T value);
    /// <summary>
    /// Предоставляет конвертацию данных в тип, но с учётом
    /// старого значения параметра (больше подходит для сложных типов)
    /// </summary>
    /// <param name="rawValue"> Сырые данные с модбаса </param>
    /// <param name="oldValue"> Старое значение параметра </param>
    /// <returns></returns>
    T Update(byte[] rawValue, T oldValue);
}

/// <summary>
/// Интерфейс для модбас конвертера
/// </summary>
public interface IModbusValueConverter { }
