/*
 * Pins the byte layouts of the Modbus value converters: integers low byte first and cut to their
 * length, floats in several widths, and floats whose top nibble F marks an error code. It also
 * covers zero-padded strings and range-checked enums, checking both directions where a converter
 * has them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.MxProtocolCommon.DataConverters;
using Xunit;

namespace ReplicationUtility.Tests.Part002
{
    public class ConverterRulesTests
    {
        [Theory]
        [InlineData(2, new byte[] { 0xFF, 0x7F }, 32767L)]
        [InlineData(3, new byte[] { 0xFE, 0xFF, 0xFF, 0x12 }, -2L)] // bytes past the length are ignored
        public void Signed_TakesTheSignFromTheLastByteOfItsLength(int length, byte[] raw, long expected)
        {
            // For length 2, FF 7F reads as 0x7FFF = 32767. For length 3, only FE FF FF is read,
            // and the top byte FF makes 0xFFFFFE negative, which is -2. ConvertBack then gives
            // those three bytes again, without the 0x12.
            var converter = new SignedConverter(length);

            Assert.Equal(expected, converter.Convert(raw));
            Assert.Equal(raw.Take(length).ToArray(), converter.ConvertBack(expected));
        }

        [Fact]
        public void Unsigned_IsLowByteFirstAndCutToItsLength()
        {
            var converter = new UnsignedConverter(2);

            // 0x12345678 keeps only its two low bytes, 78 then 56.
            Assert.Equal(new byte[] { 0x78, 0x56 }, converter.ConvertBack(0x12345678UL));
            Assert.Equal(0x5678UL, converter.Convert(new byte[] { 0x78, 0x56 }));
        }

        [Theory]
        [InlineData(2)] // the two high bytes of a float
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(8)]
        public void Float_RoundTripsInEachSupportedSize(int length)
        {
            var converter = new FloatConverter(length);

            // As a float, -1.5 is BF C0 00 00 from the top byte down, so the two high bytes alone
            // hold it exactly, and every size round trips.
            var raw = converter.ConvertBack(-1.5);

            Assert.Equal(length, raw.Length);
            Assert.Equal(-1.5, converter.Convert(raw));
        }

        [Fact]
        public void Float_RejectsAnUnsupportedSize()
        {
            // Size 5 lies between the supported 4 and 8 and is refused with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FloatConverter(5).Convert(new byte[8]));
        }

        [Theory]
        [InlineData(0x3F, false, "")] // 1.0
        [InlineData(0xF1, true, "Sensor break")] // a code of the caller's own
        [InlineData(0xF5, true, "Error 245")]
        public void FloatWithErrorCode_ReadsATopNibbleOfFAsAnErrorCode(byte lastByte, bool isError, string message)
        {
            // Only 0xF1 has a text of the caller's. Other codes fall back to "Error" and their
            // decimal value, so 0xF5 gives "Error 245".
            var converter = new FloatWithErrorCodeConverter(4, new Dictionary<int, string> { { 0xF1, "Sensor break" } });

            // Low byte first, 00 00 80 3F is the float 1.0. With a last byte of F1 or F5, the top
            // nibble F turns the value into an error: its Value is NaN and its code is that last
            // byte.
            var value = converter.Convert(new byte[] { 0, 0, 0x80, lastByte });

            Assert.Equal(isError, value.IsError);
            Assert.Equal(message, value.ErrorMessage);
            Assert.Equal(isError ? double.NaN : 1.0, value.Value);
        }

        [Fact]
        public void String_IsZeroPaddedOrCutToItsLengthAndReadBackWithoutControlCharacters()
        {
            var converter = new StringConverter(6);

            Assert.Equal(new byte[] { 0x41, 0x42, 0, 0, 0, 0 }, converter.ConvertBack("AB"));
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 }, converter.ConvertBack("ABCDEFGH"));
            // The control byte 02 is dropped and the trailing zeros end the text, so A, 02, B, 0,
            // 0, 0 reads as "AB".
            Assert.Equal("AB", converter.Convert(new byte[] { 0x41, 0x02, 0x42, 0, 0, 0 }));
        }

        [Theory]
        [InlineData(-1L)]
        [InlineData(4L)]
        public void Enum_RejectsValuesOutsideItsRange(long value)
        {
            // With these arguments, -1 and 4 fall outside the accepted range. For Convert, -1 is
            // cast to the byte 0xFF.
            var converter = new EnumConverter(1, 0, 3);

            Assert.Throws<ArgumentOutOfRangeException>(() => converter.ConvertBack(value));
            Assert.Throws<ArgumentOutOfRangeException>(() => converter.Convert(new[] { (byte)value }));
        }
    }
}
