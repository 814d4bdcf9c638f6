namespace Jalmenex.MxProtocolCommon.ValueTypes
{
    /// <summary>
    /// Класс перечисления
    /// </summary>
    public class Enumeration
    {
        
    }

    /// <summary>
    /// Класс дробного числа с фиксированной точкой
    /// </summary>
    public struct FixPoint
    {
        /// <summary>
        /// No range check is made here; the documented range is 0..18.
        /// </summary>
        public FixPoint(long value, int pointPosition)
        {
            Value = value;
            PointPosition = pointPosition;
        }
        /// <summary>
        /// Значение дроби (без учета множителя)
        /// </summary>
        public long Value { get; }


        /// <summary>
        /// Позиция точки
        /// Указывает сколько нужно добавить нулей после целого числа value для того, чтобы получить дробь (stringValue после метода ToString())
        /// Допустимые значения 0 .. 18
        /// </summary>
        public int PointPosition { get; }
    }

    /// <summary>
    /// Класс дробного числа с плавающей точкой
    /// </summary>
    public class FloatingPointWithError
    {
        /// <summary>
        /// Хранимое значение
        /// </summary>
        public double Value { get; }
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage { get; }
        /// <summary>
        /// Признак ошибки
        /// </summary>
        public bool IsError => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Any non-empty message forces Value to NaN, whatever value was passed.
        /// </summary>
        public FloatingPointWithError(double value, string errorMessage = "")
        {
            ErrorMessage = errorMessage;
            Value = IsError ? double.NaN : value;
        }
    }
}
