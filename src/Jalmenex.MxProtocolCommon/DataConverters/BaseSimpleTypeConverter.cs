namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Базовый класс для конвертеров простых типов
/// </summary>
/// <typeparam name="T"> Тип данных </typeparam>
public abstract class BaseSimpleTypeConverter<T> : IModbusValueConverter<T>
{
    /// <summary>
    /// Количество байт
    /// </summary>
    protected int _dataLength;

    /// <summary>
    /// Конвертирует сырые данные модбаса в тип
    /// </summary>
    /// <param name="rawValue"> Сырые данные модбаса </param>
    /// <returns> Значение приведённое к типу </returns>
    public abstract T Convert(byte[] rawValue);

    /// <summary>
    /// Конвертирует данные в сырые данные модбаса
    /// </summary>
    /// <param name="value"> Данные </param>
    /// <returns> Сырые данные модбаса </returns>
    public abstract byte[] ConvertBack(T value);

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт </param>
    protected BaseSimpleTypeConverter(int dataLength)
    {
        _dataLength = dataLength;
    }

    /// <summary>
    /// Предоставляет конвертацию данных в тип, но с учётом старого значения
    /// параметра (больше подходит для сложных типов)
    /// </summary>
    /// <param name="rawValue"> Сырые данные с модбаса </param>
    /// <param name="oldValue"> Старое значение параметра </param>
    /// <returns></returns>
    public virtual T Update(byte[] rawValue, T oldValue) => Convert(rawValue);

    /// <summary>
    /// Little-endian: the first byte is least significant, e.g. {0x34, 0x12} gives 0x1234. All of
    /// rawValue is read, not just _dataLength bytes, and only 8 bytes fit in the result.
    /// </summary>
    protected ulong ConvertUnsigned(byte[] rawValue)
    {
        var shift = 0;
        ulong result = 0;
        foreach (var item in rawValue)
        {
            ulong unsigned = item;
            result |= unsigned << shift;
            shift += sizeof(byte) * 8;
        }
        return result;
    }

    /// <summary>
    /// Keeps the low _dataLength bytes of the 8-byte form on a little-endian host, e.g. 0x1234 with
    /// length 2 gives {0x34, 0x12}. Higher bytes are dropped.
    /// </summary>
    protected byte[] ConvertBackUnsigned(ulong value) =>
        BitConverter.GetBytes(value).Take(_dataLength).ToArray();

    /// <summary>
    /// The sign is the top bit of byte _dataLength - 1, and the bytes above it are filled with
    /// 0xFF. E.g. length 2, {0xFE, 0xFF} gives -2. rawValue must hold at least _dataLength bytes.
    /// </summary>
    protected long ConvertSigned(byte[] rawValue)
    {
        var negative = (rawValue.Take(_dataLength).Last() & (1L << 7)) == 1L << 7;

        var bytes = new byte[8];

        if (negative)
        {
            //тут будет FF, если отрицательное (для двоичного дополнения)
            for (int i = bytes.Length - 1; i >= _dataLength; i--)
            {
                bytes[i] = 0xff;
            }
        }

        for (int i = 0; i < _dataLength; i++)
        {
            bytes[i] = rawValue[i];
        }

        return BitConverter.ToInt64(bytes, 0);
    }

    protected byte[] ConvertBackSigned(long value) =>
        BitConverter.GetBytes(value).Take(_dataLength).ToArray();
}
