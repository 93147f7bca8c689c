/*
 * Shows a register value as a duration of whole seconds, in the form "D days, H:MM:SS", and parses
 * the same forms back. Decode reads any number of registers as one unsigned count, most
 * significant register first, and splits it into days, hours, minutes and seconds. Encode accepts
 * a day prefix or colon-separated fields counted from the right, and writes one or two registers.
 */
using System;
using System.Numerics;
using System.Runtime.Serialization;
using System.Text;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{
    [FriendlyName("Time")]
    [DataContract]
    public class TimeStringViewEncoder : ReversibleViewEncoder<string>
    {
        /// <summary>
        /// Encode splits on this exact text, so the day part must be typed as Decode prints it.
        /// </summary>
        private static readonly String dayIndicator = " days, ";
        private static readonly BigInteger SECONDS_PER_DAY = new BigInteger(86400);
        private static readonly BigInteger SECONDS_PER_HOUR = new BigInteger(3600);
        private static readonly BigInteger SECONDS_PER_MINUTE = new BigInteger(60);

        /// <summary>
        /// Registers are read most significant first and treated as unsigned, as Encode writes
        /// them; the extra zero top byte keeps BigInteger from reading the high bit as a sign.
        /// </summary>
        protected override string Decode(ushort[] values, int offset, int length)
        {
            byte[] data = new byte[length * 2 + 1];

            //reverse the order of the registers and swap each pair of bytes
            for (int i = 0; i < data.Length - 1; i += 2)
            {
                // BigInteger takes the least significant byte first, so the last register fills
                // the lowest two bytes: registers 0x0001, 0x5180 make 86400, shown as "1 days,
                // 0:00:00".
                data[i] = (byte)(values[offset + length - 1 - i / 2] & 0xFF);
                data[i + 1] = (byte)(values[offset + length - 1 - i / 2] >> 8);
            }

            BigInteger bi = new BigInteger(data);
            // Each DivRem leaves its remainder in bi for the next step, so bi ends as the seconds
            // below one minute.
            BigInteger days = BigInteger.DivRem(bi, SECONDS_PER_DAY, out bi);
            BigInteger hours = BigInteger.DivRem(bi, SECONDS_PER_HOUR, out bi);
            BigInteger minutes = BigInteger.DivRem(bi, SECONDS_PER_MINUTE, out bi);

            StringBuilder sb = new StringBuilder();
            // The day part is left out when there are no whole days.
            if(days > 0)
            {
                sb.Append(days.ToString());
                sb.Append(dayIndicator);
            }

            // Hours are not padded and stay below 24; minutes and seconds always take two digits.
            sb.Append(hours.ToString());
            sb.Append(':');
            sb.Append(minutes.ToString("00"));
            sb.Append(':');
            sb.Append(bi.ToString("00"));

            return sb.ToString();
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            int day = 0;
            int hr = 0;
            int min = 0;
            int sec = 0;

            int dayIndex = value.IndexOf(dayIndicator);
            try
            {
                // A day prefix is taken only when the marker is past position 0; the text after it
                // then supplies the clock fields.
                if(dayIndex >0)
                {
                    day = int.Parse(value.Substring(0,dayIndex));
                    value = value.Substring(dayIndex + dayIndicator.Length);
                }
            }
            catch(FormatException)
            {
                throw new FormatException("Unable to parse value for 'days' from " + value);
            }

            String[] parts = value.Split(':');
            // Reversing puts seconds first, so "90" is 90 seconds, "1:30" is one minute thirty,
            // and a lone field is always seconds.
            Array.Reverse(parts);
            // A fourth field counts as days only when no day prefix was given; fields past the
            // fourth are ignored.
            if (dayIndex == -1 && parts.Length >= 4)
            {
                try { day = int.Parse(parts[3]); }
                catch (FormatException) { throw new FormatException("Unable to parse value for days from " + value); }
            }

            if (parts.Length >= 3)
            {
                try { hr = int.Parse(parts[2]); }
                catch (FormatException) { throw new FormatException("Unable to parse value for hours from " + value); }
            }
            if (parts.Length >= 2)
            {
                try { min = int.Parse(parts[1]); }
                catch (FormatException) { throw new FormatException("Unable to parse value for minutes from " + value); }
            }
            if (parts.Length >= 1)
            {
                try { sec = int.Parse(parts[0]); }
                catch (FormatException) { throw new FormatException("Unable to parse value for seconds from " + value); }
            }

            // Fields are not range-checked, so "0:90:00" gives 5400 seconds, the same as
            // "1:30:00".
            uint seconds = (uint)(((day * 24 + hr) * 60 + min) * 60 + sec);
            // Two registers store the high word first, the order in which Decode reads them.
            if (length == 2)
            {
                data[offset] = (ushort)(seconds >> 16);
                data[offset + 1] = (ushort)(seconds & 0xFFFF);
            }
            else if (length == 1 && seconds <= 0xFFFF)
            {
                // One register holds at most 65535 seconds, which Decode shows as 18:12:15.
                data[offset] = (ushort)(seconds & 0xFFFF);
            }
            else if (length == 1 && seconds > 0xFFFF)
            {
                throw new FormatException("Time value of " + seconds + " total seconds will not fit in one 16-bit register.");
            }
            else if (length > 2)
            {
                throw new FormatException("Only register lengths of one and two registers are supported.");
            }
        }

    }
}
