/*
 * Converts between a run of 16-bit registers and text for an IEEE 754 single (two registers) or
 * double (four registers), with the first register holding the most significant word. Decode
 * rebuilds the bit pattern, shows NaN by its own settings, and sends every other value through
 * Format. Format applies optional engineering prefixes, digit grouping, decimal places and units.
 * Encode strips typed units, parses the text, and splits the bytes back into registers in the same
 * word order. Options left at Default defer to SettingsFile.Instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Globalization;

namespace ModbusCommander.ViewEncoders
{
    [GenericViewEncoder.FriendlyName("Floating-Point")]
    [DataContract]
    public class FloatingPointStringViewEncoder : ReversibleViewEncoder<string>, HasUnits
    {
        /// <summary>
        /// This count is used only by the "n" format chosen when FixedDecimalPlaces is true; the
        /// "g" format ignores it.
        /// </summary>
        [DataMember]
        [DefaultValue(4)]
        [DisplayName("Decimal Places")]
        public int DecimalPlaces { get; set; }
        /// <summary>
        /// True formats with "n", which gives fixed decimals and group separators; false formats
        /// with "g", the general form with no group separators.
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        [DisplayName("Fixed Decimal Places")]
        public bool FixedDecimalPlaces { get; set; }
        /// <summary>
        /// Units are appended right after the number with no separator. With engineering units on,
        /// a leading entry from the prefix tables is removed from them and folded into the scale.
        /// </summary>
        [DataMember]
        [DefaultValue("")]
        public string Units { get; set; }
        [DataMember]
        [DisplayName("Digit Grouping")]
        [DefaultValue(DigitGroupingOption.Default)]
        public DigitGroupingOption DigitGrouping { get; set; }
        [DataMember]
        [DisplayName("Engineering Units")]
        [DefaultValue(EngineeringUnitsOption.Default)]
        public EngineeringUnitsOption EngineeringUnits { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null after construction, and Decode then falls
        /// back to "NaN".
        /// </summary>
        [DataMember(Order=2)]
        [DisplayName("Show 'NaN' as")]
        [DefaultValue("NaN")]
        public string ShowNanAs { get; set; }
        [DataMember(Order = 2)]
        [DisplayName("Show Embedded NaN Code")]
        [DefaultValue(false)]
        public bool ShowEmbeddedNanCode { get; set; }

        /// <summary>
        /// Length is the register count; only 2 and 4 are accepted.
        /// </summary>
        protected override string Decode(ushort[] values, int offset, int length)
        {
            if (length == 2)
            {
                ushort upper = values[offset];
                ushort lower = values[offset+1];
                // The first register goes into the upper 16 bits, so 0x3F80 followed by 0x0000
                // forms 0x3F800000, which reads as 1.0.
                int temp = (upper << 16) | lower;
                float val = BitConverter.ToSingle(BitConverter.GetBytes(temp), 0);//the decode value is in little-endian, so endianness doesn't matter here.
                try
                {
                    if (float.IsNaN(val))
                    {
                        string output = ShowNanAs ?? "NaN";
                        // Appends the pattern's low 22 bits in decimal, so NaNs with different
                        // payloads can be told apart.
                        if(ShowEmbeddedNanCode)
                            output += " (" + ((temp & 0x3FFFFF)) + ")"; // show payload as well
                        return output;
                    }
                    else
                    {
                        return Format(val);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from Format is rewrapped as a FormatException that names the
                    // value.
                    throw new FormatException("Problem formatting " + val + ": " + ex.Message);
                }
            }
            else if (length == 4)
            {
                // convert to double representation
                long val1 = values[offset];
                long val2 = values[offset + 1];
                long val3 = values[offset + 2];
                long val4 = values[offset + 3];
                // Each register is widened to long before shifting, so the upper words survive the
                // 48- and 32-bit shifts.
                long temp = (val1 << 48) | (val2 << 32) | (val3 << 16) | val4;                
                double val = BitConverter.ToDouble(BitConverter.GetBytes(temp), 0);//the decode value is little endian, so endianness doesn't matter.
                try
                {
                    if (double.IsNaN(val))
                    {
                        string output = ShowNanAs ?? "NaN";
                        // This mask keeps the 52 fraction bits of the double.
                        if (ShowEmbeddedNanCode)
                            output += " (" + ((temp & 0xFFFFFFFFFFFFF)) + ")"; // show payload as well
                        return output;
                    }
                    else
                    {
                        return Format(val);
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException("Problem formatting " + val + ": " + ex.Message);
                }
            }
            else if (length == 1)
            {
                // Single-register fields get a hint to use 32 or 64 bits; any other length is
                // rejected outright.
                throw new FormatException("16-bit floating-point views are not supported. Try setting the field length to 32 or 64 bits.");
            }
            else
            {
                throw new FormatException("Only 32-bit and 64-bit floating point views are supported.");
            }
        }

        /// <summary>
        /// Engineering units apply when the field option is True, or when it is Default and the
        /// global setting is on. The method can also be called directly with any double.
        /// </summary>
        public string Format(double d)
        {
            string units = this.Units;

            if ((EngineeringUnits == EngineeringUnitsOption.True) || ((EngineeringUnits == EngineeringUnitsOption.Default) && SettingsFile.Instance.EngineeringUnits))
            {
                //prefix replacement
                int step = Extensions.EngineeringScaleFactor(Math.Abs(d));
                if (step > 12) //tera (top end of range)
                    step = 12;
                else if (step < -9) //nano (bottom end of range)
                    step = -9;

                // Scales the value into the chosen step; for example, with step 3 the value 12345
                // becomes 12.345.
                d *= Math.Pow(10, -step);

                // If the scaled value still reaches 1000, it moves up one step: 1000.0 at step 3
                // becomes 1.0 at step 6.
                if (d >= 1000 && step < 12) //deal with rounding
                {
                    d /= 1000;
                    step += 3;
                }

                // A multiplier at index i adds (i+1)*3 to the step, matching the selection below
                // where step 3 picks index 0. Its character is then removed from Units so the
                // prefix is not shown twice.
                bool matchedFirst = false;
                for (int i = 0; i < Extensions.EngineeringPrefixMultipliers.Length && units != null; i++)
                {
                    string mult = Extensions.EngineeringPrefixMultipliers[i];
                    if (units.Trim().StartsWith(mult))
                    {
                        step += (i + 1) * 3;
                        units = units.Remove(units.IndexOf(mult), 1);
                        matchedFirst = true;
                        break;
                    }
                }

                // The divider table is checked only when no multiplier matched; a divider at index
                // i subtracts (i+1)*3.
                for (int i = 0; i < Extensions.EngineeringPrefixDividers.Length && units != null && !matchedFirst; i++)
                {
                    string div = Extensions.EngineeringPrefixDividers[i];
                    if (units.Trim().StartsWith(div))
                    {
                        step -= (i + 1) * 3;
                        units = units.Remove(units.IndexOf(div), 1);
                        matchedFirst = true;
                        break;
                    }
                }
                
                // Step 3 maps to multiplier index 0 and step -3 to divider index 0; steps 0 to 2
                // get no prefix.
                string prefix = "";
                if (step >= 3)
                    prefix = Extensions.EngineeringPrefixMultipliers[step/3-1];
                else if (step < 0)
                    prefix = Extensions.EngineeringPrefixDividers[(-step)/3-1];

                // Without units the prefix alone is appended. Otherwise it goes before the first
                // non-blank character, so spaces or tabs between the number and the units are
                // kept.
                if (units == null || units.Trim() == "")
                {
                    units = prefix;
                }
                else
                {
                    //insert it in front of the first letter.
                    for (int i = 0; i < units.Length; i++)
                    {
                        if (units[i] == ' ' || units[i] == '	' || units[i] == ' ')
                            continue;
                        else
                        {
                            units = units.Insert(i, prefix);
                            break;
                        }
                    }
                }
            }


            // The format works on a clone because the culture's own NumberFormatInfo can be
            // read-only, and so that changes stay local to this call.
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            
            // Grouping is removed when the field says False, or when it says Default and the
            // global setting is off.
            if ((DigitGrouping == DigitGroupingOption.Default && !SettingsFile.Instance.DigitGrouping)||DigitGrouping == DigitGroupingOption.False)
                nf.NumberGroupSeparator = "";
            
            nf.NumberDecimalDigits = DecimalPlaces;

            // With "n", 1234.5 at 2 decimal places gives "1,234.50" in an English culture; "g"
            // would give "1234.5".
            string format = FixedDecimalPlaces ? "n" : "g";

            string valueStr = d.ToString(format, nf);
            // A null Units adds nothing to the output.
            if(units != null)
                valueStr += units;

            return valueStr;
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            //if the user puts in the units, like a dumbass, deal with it
            if (Units != null && Units != string.Empty && value.ToLower().EndsWith(Units.ToLower().Trim()))
                value = value.Substring(0, value.Length - Units.Trim().Length).Trim();
            // NumberStyles.Number in the current culture accepts a sign, group separators and a
            // decimal point, but not an exponent.
            if (length == 2)
            {
                float val = float.Parse(value, NumberStyles.Number);
                byte[] bytes = BitConverter.GetBytes(val);//encode value is little endian, so endianness doesn't matter.
                // On a little-endian machine 1.0f has bytes 00 00 80 3F, so the first register
                // gets 0x3F80 and the second 0x0000, which is the order Decode reads.
                data[offset] = (ushort)((bytes[3] << 8) | bytes[2]);//stored big endian
                data[offset+1] = (ushort)((bytes[1] << 8) | bytes[0]);//stored big endian
            }
            else if (length == 4)
            {
                // Doubles fill four registers in the same order, with bytes 7 and 6 going to the
                // first one.
                double val = double.Parse(value, NumberStyles.Number);
                byte[] bytes = BitConverter.GetBytes(val);//encode value is little endian, so endianness doesn't matter.
                data[offset] = (ushort)((bytes[7] << 8) | bytes[6]);//stored big endian
                data[offset + 1] = (ushort)((bytes[5] << 8) | bytes[4]);//stored big endian
                data[offset + 2] = (ushort)((bytes[3] << 8) | bytes[2]);//stored big endian
                data[offset + 3] = (ushort)((bytes[1] << 8) | bytes[0]);//stored big endian
            }
            else if (length == 1)
            {
                throw new FormatException("16-bit floating-point views are not supported. Try setting the field length to 32 or 64 bits.");
            }
            else
            {
                throw new FormatException("Only 32-bit and 64-bit floating point views are supported.");
            }
        }

        /// <summary>
        /// General FPFPE format, no units.
        /// </summary>
        public FloatingPointStringViewEncoder()
            :this(4, null)
        { }

        /// <summary>
        /// General FPFPE format, but with units.
        /// </summary>
        public FloatingPointStringViewEncoder(string units)
        {
            // DecimalPlaces stays 0 here and the "g" format is chosen, so the value shows in
            // general form followed by the units.
            this.FixedDecimalPlaces = false;
            this.Units = units;
        }

        /// <summary>
        /// Allows you to declare a fixed-length floating-point database format, with optional units.
        /// </summary>
        /// <param name="decimalPlaces"></param>
        /// <param name="units"></param>
        public FloatingPointStringViewEncoder(int decimalPlaces, string units = null)
        {
            // The parameterless constructor also lands here, with 4 places and no units.
            FixedDecimalPlaces = true;
            DecimalPlaces = decimalPlaces;
            Units = units;
        }
        /// <summary>
        /// DataContract deserialization does not run constructors, so this seeds the NaN settings
        /// first. Data saved without those members keeps "NaN" and no payload.
        /// </summary>
        [OnDeserializing]
        void SetDefaultNanSettings(StreamingContext c)
        {
            ShowNanAs = "NaN";
            ShowEmbeddedNanCode = false;
        }
    }
}
