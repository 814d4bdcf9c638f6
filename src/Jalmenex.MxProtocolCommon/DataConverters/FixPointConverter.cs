using Jalmenex.MxProtocolCommon.ValueTypes;

namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер вычислимых значений, хранимых в формате фиксированной точки, в тип <see cref="FixPoint"/> 
/// </summary>
public class FixPointConverter : BaseSimpleTypeConverter<FixPoint>
{
    /// <summary>
    /// Позиция точки
    /// </summary>
    private readonly int _pointPosition;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="pointPosition"> Позиция точки </param>
    /// <param name="dataLength"> Количество байт массива </param>
    public FixPointConverter(int pointPosition, int dataLength) : base(dataLength)
    {
        _pointPosition = pointPosition;
    }

    /// <summary>
    /// The raw bytes hold the scaled signed integer, and the point position comes from this
    /// converter.
    /// </summary>
    public override FixPoint Convert(byte[] rawValue)
    {
        return new FixPoint(ConvertSigned(rawValue), _pointPosition);
    }

    public override byte[] ConvertBack(FixPoint value)
    {
        // Only the integer Value is written; the point position is not encoded.
        return ConvertBackSigned(value.Value);
    }

    public override FixPoint Update(byte[] rawValue, FixPoint oldValue)
    {
        // Keeps the old value's point position instead of _pointPosition, so it survives a
        // re-read.
        return new FixPoint(ConvertSigned(rawValue), oldValue.PointPosition);
    }
}
