/*
 * Converts fixed-length strings with a code page chosen by the current culture's two-letter
 * language through SupportedLanguages, or code page 1251 when that language has no entry. Convert
 * removes the characters in InvalidCharacters.Characters. ConvertBack zero-pads or truncates to
 * exactly _dataLength bytes.
 */
using System.Text;
using System.Globalization;

namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер строк
/// </summary>
public class StringConverter : BaseSimpleTypeConverter<string>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт </param>
    public StringConverter(int dataLength) : base(dataLength) { }

    public override string Convert(byte[] rawValue)
    {
        //я не люблю код такого вида, но более корректного решения
        //как распознать кодировку не нашёл
        int codePage;
        try
        {
            // The lookup runs on every call, so changing CultureInfo.CurrentCulture changes the
            // encoding used by later conversions.
            codePage = SupportedLanguages.LanguageToModificator[CultureInfo.CurrentCulture.TwoLetterISOLanguageName].TableCode;
        }
        catch (KeyNotFoundException)
        {
            codePage = 1251;
        }
        var encoding = Encoding.GetEncoding(codePage);

        return encoding.GetString(rawValue.ToArray()).ReplaceAll(InvalidCharacters.Characters, "");
    }

    public override byte[] ConvertBack(string value)
    {
        int codePage;
        try
        {
            codePage = SupportedLanguages.LanguageToModificator[CultureInfo.CurrentCulture.TwoLetterISOLanguageName].TableCode;
        }
        catch (KeyNotFoundException)
        {
            codePage = 1251;
        }
        var encoding = Encoding.GetEncoding(codePage);
        var bytes = encoding.GetBytes(value);
        // Example with _dataLength 6: "abc" encodes to 3 bytes and gains 3 zero bytes, while a
        // 9-byte encoding is cut to its first 6 bytes.
        if (bytes.Length < _dataLength)
        {
            var pad = new byte[_dataLength - bytes.Length];
            for (int i = 0; i < pad.Length; i++)
            {
                pad[i] = 0;
            }
            bytes = bytes.Concat(pad).ToArray();
        }
        return bytes.Take(_dataLength).ToArray();
    }
}
