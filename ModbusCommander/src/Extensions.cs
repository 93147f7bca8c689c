using System;

namespace ModbusCommander
{
    /// <summary>
    /// Engineering notation: powers of ten in steps of three and their unit prefixes.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Prefixes for 10^3, 10^6, 10^9 and 10^12.
        /// </summary>
        public static readonly string[] EngineeringPrefixMultipliers = { "k", "M", "G", "T" };

        /// <summary>
        /// Prefixes for 10^-3, 10^-6 and 10^-9.
        /// </summary>
        public static readonly string[] EngineeringPrefixDividers = { "m", "µ", "n" };

        /// <summary>
        /// The largest power of ten that is a multiple of 3 and not above the value: 1500 gives 3,
        /// 0.02 gives -3. Zero, infinities and NaN give 0.
        /// </summary>
        public static int EngineeringScaleFactor(double value)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return 0;
            return (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
        }
    }
}
