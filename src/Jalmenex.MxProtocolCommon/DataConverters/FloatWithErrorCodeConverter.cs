using Jalmenex.MxProtocolCommon.ValueTypes;
using Jalmenex.MxProtocolCommon.Properties;

namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер вещественного числа, которое
/// может вернуть код ошибки
/// </summary>
public class FloatWithErrorCodeConverter : BaseSimpleTypeConverter<FloatingPointWithError>
{
    /// <summary>
    /// Коды ошибок, не указанных явно в ErrorCodeResources
    /// </summary>
    private readonly IDictionary<int, string> _additionalErrorCodeToMessage;

    /// <summary>
    /// Конвертер вещественного числа
    /// </summary>
    private readonly FloatConverter _floatConverter;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт </param>
    public FloatWithErrorCodeConverter(int dataLength, IDictionary<int, string> additionalErrorCodeToMessage) : base(dataLength)
    {
        // May be null, in which case only the resource messages are used.
        _additionalErrorCodeToMessage = additionalErrorCodeToMessage;

        _floatConverter = new FloatConverter(dataLength);
    }

    /// <summary>
    /// Проверяет, является ли переданный набор сырых данных кодом ошибки
    /// </summary>
    /// <param name="rawValue"> Сырые данные </param>
    /// <param name="code"> Код ошибки </param>
    /// <returns>
    /// true - если данные представляют код ошибки,
    /// false - если данные представляют число
    /// </returns>
    protected virtual bool IsErrorCode(byte[] rawValue, out int code)
    {
        // If the upper four bits of the most significant byte are all set, that byte, 240–255, is
        // the error code, e.g. top byte 0xF7 gives code 247. Any value with such a top byte is
        // reported as an error, never as a number.
        if ((rawValue[_dataLength - 1] & 0b11110000) == 0b11110000)
        {
            code = rawValue[_dataLength - 1];
            return true;
        }
        code = -1;
        return false;
    }

    public override FloatingPointWithError Convert(byte[] rawValue)
    {
        if (IsErrorCode(rawValue, out int code))
        {
            // Additional codes take precedence over the generic Err format. Every error result
            // carries NaN.
            if (_additionalErrorCodeToMessage?.ContainsKey(code) == true)
                return new FloatingPointWithError(double.NaN, _additionalErrorCodeToMessage[code]);
            return new FloatingPointWithError(double.NaN, string.Format(ErrorCodeResources.Err, code));
        }
        // A plain number always carries an empty message.
        return new FloatingPointWithError(_floatConverter.Convert(rawValue), "");
    }

    /// <summary>
    /// Only Value is encoded; the message is not written.
    /// </summary>
    public override byte[] ConvertBack(FloatingPointWithError value) => _floatConverter.ConvertBack(value.Value);

    public override FloatingPointWithError Update(byte[] rawValue, FloatingPointWithError oldValue) => Convert(rawValue);
}
