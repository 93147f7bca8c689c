using System;
using System.Collections.Generic;

namespace ModbusCommander
{
    /// <summary>
    /// The blocks of one poll. Views look up their registers in whichever block contains them.
    /// </summary>
    public class DataBlockCollection
    {
        /// <summary>
        /// Thrown when no block of the poll contains the registers asked for.
        /// </summary>
        public class NoDataException : Exception
        {
            public NoDataException(RegisterBlockDefinition definition)
                : base("No data has been read for " + definition + ".")
            {
            }
        }

        private List<DataBlock> blocks = new List<DataBlock>();

        public bool HasErrors { get; private set; }

        public void Add(DataBlock block)
        {
            blocks.Add(block);
            if (block.Exception != null)
                HasErrors = true;
        }

        /// <summary>
        /// The exception of the first block that contains the definition, or null when that block
        /// was read or no block contains it.
        /// </summary>
        public Exception GetException(RegisterBlockDefinition definition)
        {
            DataBlock block = Find(definition);
            return block == null ? null : block.Exception;
        }

        /// <summary>
        /// A copy of the definition's words, taken from the first block that contains it. Throws
        /// that block's exception, or NoDataException when no block contains it.
        /// </summary>
        public ushort[] GetData(RegisterBlockDefinition definition)
        {
            DataBlock block = Find(definition);
            if (block == null)
                throw new NoDataException(definition);
            if (block.Exception != null)
                throw block.Exception;

            ushort[] words = new ushort[definition.Length];
            Array.Copy(block.Data, definition.Address - block.Definition.Address, words, 0, definition.Length);
            return words;
        }

        private DataBlock Find(RegisterBlockDefinition definition)
        {
            foreach (DataBlock block in blocks)
                if (block.Definition.Contains(definition))
                    return block;
            return null;
        }
    }
}
