/*
 * Converts between a register's numeric protocol address and the text shown to the user, in
 * hexadecimal, plain decimal or Modicon style. Format adds one when StartFromOne is set, then
 * renders the address, choosing the Modicon range from the function code. Parse removes any hex
 * prefix or Modicon range base, then takes the one back off, so both methods depend on the same
 * two settings.
 */
using System;
using System.Runtime.Serialization;

namespace ModbusCommander
{
    /// <summary>
    /// Only Type and StartFromOne are data members, so they are the whole persisted state of a
    /// format.
    /// </summary>
    [DataContract]
    public class ModbusAddressFormat
    {
        public enum FormatType { Hexadecimal, Decimal, Modicon };

        [DataMember]
        public FormatType Type { get; set; }

        [DataMember]
        public bool StartFromOne { get; set; }

        public ModbusAddressFormat(FormatType type, bool startFromOne)
        {
            Type = type;
            StartFromOne = startFromOne;
        }

        /// <summary>
        /// Works on a copy of the address, so the caller's value is unchanged; for example 255 with
        /// StartFromOne becomes 256 and renders as "0x0100", "256" or, for a holding register,
        /// "40256".
        /// </summary>
        public string Format(int address, byte functionCode)
        {
            if (StartFromOne)
                address++;

            switch (Type)
            {
                case FormatType.Hexadecimal:
                    return "0x" + address.ToString("X4");
                case FormatType.Decimal:
                    return address.ToString("D");
                case FormatType.Modicon:
                    // Modicon style puts each register kind in its own five-digit range: coils as
                    // the bare number, discrete inputs plus 10000, input registers plus 30000 and
                    // holding registers plus 40000. Any other function code falls back to plain
                    // decimal.
                    if (functionCode == RegisterType.Coil)
                        return address.ToString("D5");
                    else if (functionCode == RegisterType.DiscreteInput)
                        return (10000 + address).ToString("D5");
                    else if (functionCode == RegisterType.HoldingRegister)
                        return (40000 + address).ToString("D5");
                    else if (functionCode == RegisterType.InputRegister)
                        return (30000 + address).ToString("D5");
                    else
                        return address.ToString("D");
            }

            // Should never be reached, only to satisfy the compiler
            return "0x" + address.ToString("X4");
        }

        /// <summary>
        /// Parses text in the current style back to a protocol address; malformed text or a value
        /// above 65535 makes ushort.Parse throw.
        /// </summary>
        public ushort Parse(string modbusAddress)
        {
            ushort result = 0;

            switch (Type)
            {
                case FormatType.Hexadecimal:
                    // Both upper and lower case prefixes are accepted, and text without a prefix
                    // is read as bare hex digits.
                    if (modbusAddress.StartsWith("0x") || modbusAddress.StartsWith("0X"))
                        modbusAddress = modbusAddress.Substring(2);

                    result = ushort.Parse(modbusAddress,
                                        System.Globalization.NumberStyles.HexNumber);
                    break;

                case FormatType.Decimal:
                    result = ushort.Parse(modbusAddress,
                                        System.Globalization.NumberStyles.Number);
                    break;

                case FormatType.Modicon:
                    int n = int.Parse(modbusAddress,
                                        System.Globalization.NumberStyles.Number);

                    // The function code is not consulted here; the largest range base the number
                    // exceeds is subtracted, for example "40017" gives 17 and "00017" stays 17.
                    if (n > 40000)
                        n -= 40000;
                    else if (n > 30000)
                        n -= 30000;
                    else if (n > 10000)
                        n -= 10000;

                    result = (ushort)n;
                    break;
            }

            // Undoes the offset added by Format; a parsed 0 decrements past zero and wraps to
            // 65535 when overflow checking is off.
            if (StartFromOne)
                result--;

            return result;
        }
    }
}
