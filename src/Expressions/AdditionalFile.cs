using System;

namespace Expressions
{
    /// <summary>
    /// Класс дополнительного файла на выполнение
    /// </summary>
    [Serializable]
    public sealed class AdditionalFile
    {
        #region Fields

        /// <summary>
        /// Адрес памяти, куда сбрасывается дополнительный файл
        /// </summary>
        public int Address { get; }

        /// <summary>
        /// Массив данных файла
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string Name { get; }

        #endregion


        #region Constructors

        /// <summary>
        /// Дополнительный файл на выполнение
        /// </summary>
        /// <param name="address">Адрес памяти, куда сбрасывается дополнительный файл</param>
        /// <param name="data">Массив данных файла</param>
        /// <param name="name">Имя файла</param>
        public AdditionalFile(int address, byte[] data, string name)
        {
            // Only positive addresses are accepted, so zero or a negative value fails here rather
            // than when the file is written to device memory.
            if (address <= 0) throw new ArgumentOutOfRangeException(nameof(address));
            Address = address;
            // The array is stored as given, not copied, so later changes by the caller show
            // through Data.
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        #endregion
    }
}
