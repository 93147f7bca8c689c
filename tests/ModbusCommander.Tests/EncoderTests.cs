/*
 * Checks the view encoders, which turn a run of 16-bit registers into the value or text a view
 * shows and turn an edit back into registers. Most cases are round trips: registers are decoded to
 * text, and that text is then encoded into a fresh array of the same length, which must match.
 * Other tests cover how edits are parsed, how word order and display options fall back to the
 * global settings, and which inputs raise a FormatException. The settings are a shared singleton,
 * so each test starts from the values the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ModbusCommander.ViewEncoders;
using Xunit;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// Each encoder family shows registers as a view does and encodes an edit back, with the
    /// word order and display settings it follows.
    /// </summary>
    public class EncoderTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before each one and undoes any
        /// setting an earlier test changed.
        /// </summary>
        public EncoderTests()
        {
            // With the invariant culture, digits group with "," and decimals use ".", and every
            // expected string depends on that.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            SettingsFile.Instance.DigitGrouping = true;
            SettingsFile.Instance.EngineeringUnits = false;
            SettingsFile.Instance.ReverseWordOrder = false;
        }

        /// <summary>
        /// Decodes from a copy, so nothing the encoder does to its input can change the array the
        /// theory later compares against.
        /// </summary>
        private static string Decode(GenericViewEncoder encoder, params ushort[] registers)
        {
            return encoder.DecodeObject((ushort[])registers.Clone(), 0, registers.Length).ToString();
        }

        private static ushort[] Encode(GenericViewEncoder encoder, int length, object value)
        {
            ushort[] registers = new ushort[length];
            encoder.EncodeObject(registers, 0, length, value);
            return registers;
        }

        /// <summary>
        /// Each row is an encoder, its registers and the text shown. For example, 0xFFFF, 0xFB2E
        /// read most significant word first is the 32-bit value -1234, shown as "-1,234". Likewise,
        /// 0x4366, 0x8000 is the single-precision float 230.5, shown with two decimals and " V".
        /// </summary>
        public static IEnumerable<object[]> RoundTrips()
        {
            yield return new object[] { new SignedDecimalStringViewEncoder(), new ushort[] { 0xFFFF, 0xFB2E }, "-1,234" };
            yield return new object[] { new SignedDecimalStringViewEncoder(" V", 5) { DigitGrouping = DigitGroupingOption.False }, new ushort[] { 42 }, "00042 V" };
            yield return new object[] { new UnsignedDecimalStringViewEncoder(), new ushort[] { 0xFFFF }, "65,535" };
            yield return new object[] { new HexadecimalStringViewEncoder() { HexadecimalIndicator = "0x" }, new ushort[] { 0x1234, 0xABCD }, "0x1234ABCD" };
            yield return new object[] { new HexadecimalStringViewEncoder() { HexadecimalIndicator = "h", IndicatorAfterValue = true }, new ushort[] { 0x001F }, "001Fh" };
            yield return new object[] { new HexadecimalStringViewEncoder() { HexadecimalIndicator = "0x" }, new ushort[] { 0xFFFF }, "0xFFFF" };
            yield return new object[] { new FixedPointStringViewEncoder(2) { Units = " kWh" }, new ushort[] { 1234 }, "12.34 kWh" };
            // 0xFFFF, 0xFF9C is -100 as a 32-bit integer, which is -1.00 with two decimal places.
            yield return new object[] { new FixedPointStringViewEncoder(2), new ushort[] { 0xFFFF, 0xFF9C }, "-1.00" };
            yield return new object[] { new FloatingPointStringViewEncoder(2, " V"), new ushort[] { 0x4366, 0x8000 }, "230.50 V" };
            yield return new object[] { new FloatingPointStringViewEncoder(3), new ushort[] { 0x3FF8, 0, 0, 0 }, "1.500" };
            // 0x00015FCD is 90061 seconds: one day of 86400 plus 3661 seconds, or 1:01:01.
            yield return new object[] { new TimeStringViewEncoder(), new ushort[] { 0x0001, 0x5FCD }, "1 days, 1:01:01" };
            yield return new object[] { new TimeStringViewEncoder(), new ushort[] { 40000 }, "11:06:40" };
            yield return new object[] { new TwoRegisterRatioStringViewEncoder(), new ushort[] { 1000, 3 }, "1,000:3" };
            yield return new object[] { new EnumerationStringViewEncoder() { TextCodes = new List<string> { "Off", "On" } }, new ushort[] { 1 }, "On" };
            yield return new object[] { new EnumerationViewEncoder() { TextCodes = new Dictionary<int, string> { { 0, "Off" }, { 7, "Fault" } } }, new ushort[] { 7 }, "Fault" };
        }

        [Theory]
        [MemberData(nameof(RoundTrips))]
        public void TextEncodersShowRegistersAndWriteTheTextBack(GenericViewEncoder encoder, ushort[] registers, string text)
        {
            Assert.Equal(text, Decode(encoder, registers));
            // The encoder must accept exactly the text it produced, including units, indicator and
            // grouping.
            Assert.Equal(registers, Encode(encoder, registers.Length, text));
        }

        [Fact]
        public void ValueEncodersShowRegistersAndWriteTheValueBack()
        {
            // 0xFFFF, 0xFFFE is -2 as a signed 32-bit value, and 1, 2 is 0x00010002, or 65538,
            // unsigned. True is encoded into the last of the two registers.
            Assert.Equal(-2, new IntegerViewEncoder().DecodeObject(new ushort[] { 0xFFFF, 0xFFFE }, 0, 2));
            Assert.Equal(65538u, new UnsignedIntegerViewEncoder().DecodeObject(new ushort[] { 1, 2 }, 0, 2));
            Assert.Equal(new ushort[] { 0, 1 }, Encode(new BooleanViewEncoder(), 2, true));
            Assert.Equal(false, new BooleanViewEncoder().DecodeObject(new ushort[] { 0, 0 }, 0, 2));
        }

        [Fact]
        public void EditsAreReadAsTheViewShowsThem()
        {
            HexadecimalStringViewEncoder hex = new HexadecimalStringViewEncoder() { HexadecimalIndicator = "0x" };
            // A hexadecimal view still reads a plain number as decimal: "40000" becomes 0x9C40,
            // and "-1" sets every bit of both registers.
            Assert.Equal(new ushort[] { 0x9C40 }, Encode(hex, 1, "40000"));
            Assert.Equal(new ushort[] { 0xFFFF, 0xFFFF }, Encode(hex, 2, "-1"));
            // "1.234" with two decimal places stores 123, and "0x10" is read as 16 and then scaled
            // by 100 to 1600.
            Assert.Equal(new ushort[] { 123 }, Encode(new FixedPointStringViewEncoder(2), 1, "1.234"));
            Assert.Equal(new ushort[] { 1600 }, Encode(new FixedPointStringViewEncoder(2), 1, "0x10"));
        }

        [Fact]
        public void WordOrderFollowsTheViewOrElseTheGlobalSetting()
        {
            SignedDecimalStringViewEncoder view = new SignedDecimalStringViewEncoder() { MultiregisterWordOrder = WordOrderOption.LeastSignificantFirst };
            ushort[] registers = { 1, 0 };
            // Decoding twice gives the same text, so reading least significant word first leaves
            // the caller's array unchanged.
            Assert.Equal("1", view.DecodeObject(registers, 0, 2));
            Assert.Equal("1", view.DecodeObject(registers, 0, 2));
            Assert.Equal(new ushort[] { 1, 0 }, Encode(view, 2, "1"));

            SignedDecimalStringViewEncoder global = new SignedDecimalStringViewEncoder();
            // With the global reverse setting, a view with no word order of its own reads 1, 0 as
            // 1. Once the view asks for most significant first, it reads 0x00010000, or 65,536.
            SettingsFile.Instance.ReverseWordOrder = true;
            Assert.Equal("1", Decode(global, 1, 0));
            global.MultiregisterWordOrder = WordOrderOption.MostSignificantFirst;
            Assert.Equal("65,536", Decode(global, 1, 0));
        }

        [Fact]
        public void DisplaySettingsApplyWhereTheViewDefersToThem()
        {
            // A view that leaves the option unset follows the global setting, and an explicit True
            // overrides it.
            SettingsFile.Instance.DigitGrouping = false;
            Assert.Equal("1234", Decode(new SignedDecimalStringViewEncoder(), 1234));
            Assert.Equal("1,234", Decode(new SignedDecimalStringViewEncoder() { DigitGrouping = DigitGroupingOption.True }, 1234));

            SettingsFile.Instance.EngineeringUnits = true;
            FloatingPointStringViewEncoder power = new FloatingPointStringViewEncoder(1, "W");
            // Engineering units move the prefix with the value: 1500 W becomes 1.5kW, 1500 kW
            // becomes 1.5MW and 0.5 mV becomes 500.0µV, while 5 mV stays as it is.
            Assert.Equal("1.5kW", power.Format(1500));
            Assert.Equal("1.5MW", new FloatingPointStringViewEncoder(1, "kW").Format(1500));
            Assert.Equal("500.0µV", new FloatingPointStringViewEncoder(1, "mV").Format(0.5));
            Assert.Equal("5.0mV", new FloatingPointStringViewEncoder(1, "mV").Format(5));
            // An explicit False on the view wins over the global setting.
            power.EngineeringUnits = EngineeringUnitsOption.False;
            Assert.Equal("1500.0W", power.Format(1500));
        }

        [Fact]
        public void ValuesThatDoNotFitOrParseAreRefused()
        {
            // 40000 is above 32767, the largest signed 16-bit value, so one register cannot hold
            // it.
            Assert.Contains("will not fit in a 16-bit register", Assert.Throws<FormatException>(() => Encode(new SignedDecimalStringViewEncoder(), 1, "40000")).Message);
            Assert.Throws<FormatException>(() => Encode(new FixedPointStringViewEncoder(2), 1, "1.2.3"));
            Assert.Throws<FormatException>(() => Encode(new UnsignedDecimalStringViewEncoder(), 1, "-1"));
            Assert.Throws<FormatException>(() => Encode(new TwoRegisterRatioStringViewEncoder(), 2, "5"));
            Assert.Throws<FormatException>(() => Encode(new EnumerationViewEncoder() { TextCodes = new Dictionary<int, string> { { 0, "Off" } } }, 1, "On"));
            // A float view given a single register refuses to decode, while 0x7FC0, 0 is a NaN
            // pattern and decodes to "NaN".
            Assert.Throws<FormatException>(() => Decode(new FloatingPointStringViewEncoder(), 1));
            // A read-only view refuses the encode with a plain Exception rather than a
            // FormatException.
            Assert.Equal("This object is read-only.", Assert.Throws<Exception>(() => Encode(new SignedDecimalStringViewEncoder() { ReadOnly = true }, 1, "1")).Message);
            Assert.Equal("NaN", Decode(new FloatingPointStringViewEncoder(), 0x7FC0, 0));
        }
    }
}
