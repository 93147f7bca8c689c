using System;

namespace ModbusCommander
{
    /// <summary>
    /// Times named steps and prints how long they took, when benchmarking is enabled.
    /// </summary>
    static class Benchmarker
    {
        public static bool BenchmarkingEnabled { get; set; }

        /// <summary>
        /// Returns the start time, to hand back to StopBenchmark.
        /// </summary>
        public static int StartBenchmark()
        {
            return Environment.TickCount;
        }

        public static void StopBenchmark(int start, string name)
        {
            if (BenchmarkingEnabled)
                Console.WriteLine(name + ": " + (Environment.TickCount - start) + " ms");
        }
    }
}
