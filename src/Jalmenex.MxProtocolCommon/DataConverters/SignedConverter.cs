namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер целых чисел со знаком
/// </summary>
public class SignedConverter : BaseSimpleTypeConverter<long>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт</param>
    public SignedConverter(int dataLength) : base(dataLength) { }

    /// <summary>
    /// Reading sign-extends from _dataLength bytes. Writing keeps only that many low bytes, so
    /// values wider than that wrap.
    /// </summary>
    public override long Convert(byte[] rawValue) =>
        ConvertSigned(rawValue);

    public override byte[] ConvertBack(long value) =>
        ConvertBackSigned(value);
}
