using System;

namespace ModbusCommander
{
    /// <summary>
    /// The outcome of reading one register block: its words, or the exception that stopped the
    /// read.
    /// </summary>
    public class DataBlock
    {
        public RegisterBlockDefinition Definition { get; private set; }
        public ushort[] Data { get; private set; }
        public Exception Exception { get; private set; }

        public DataBlock(RegisterBlockDefinition definition, ushort[] data)
        {
            Definition = definition;
            Data = data;
        }

        public DataBlock(RegisterBlockDefinition definition, Exception exception)
        {
            Definition = definition;
            Exception = exception;
        }
    }
}
