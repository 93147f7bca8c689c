using System;
using System.Linq;
using System.Text;

namespace ModbusCommander
{
    /// <summary>
    /// Keeps track of a write to a register
    /// </summary>
    public class RegisterWrite
    {
        /// <summary>
        /// A block definition defining the field to be written to
        /// </summary>
        public RegisterBlockDefinition Definition { get; private set; }
        /// <summary>
        /// The values being written
        /// </summary>
        public UInt16[] Values { get; private set; }
        /// <summary>
        /// The state of the write request
        /// </summary>
        public WriteState State { get; set; }
        /// <summary>
        /// If the state is set to failed, this may be set with an
        /// exception to describe what failed
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// A unique identifier
        /// </summary>
        private readonly long id = -1;

        /// <summary>
        /// A unique identifier that separates this instance from all others
        /// </summary>
        public long ID { get { return id; } }

        /// <summary>
        /// Create a write
        /// </summary>
        /// <param name="definition">A definition of the target field</param>
        /// <param name="values">The values to be written</param>
        public RegisterWrite(RegisterBlockDefinition definition, UInt16[] values)
        {
            this.Definition = definition;
            this.Values = values;
            // Every write starts out Queued with no exception. Later code moves it to Successful
            // or Failed.
            this.State = WriteState.Queued;
            this.Exception = null;
            // The counter is read and then advanced, so IDs run 0, 1, 2… in construction order
            // within one run of the program, and the -1 initializer never survives construction.
            this.id = nextID++;
        }

        /// <summary>
        /// Get a textual representation of the write
        /// </summary>
        /// <returns>a string</returns>
        public override string ToString()
        {
            // Values are written back to back as four hex digits with no separator, e.g. {0x12,
            // 0xABCD} gives "Writing 0012ABCD to <definition> [3]". The 30 is only the starting
            // capacity.
            StringBuilder sb = new StringBuilder(30);
            sb.Append("Writing ");
            for (int i = 0; i < Values.Length; i++)
                sb.Append(Values[i].ToString("X4"));
            sb.Append(" to ");
            sb.Append(Definition.ToString());
            sb.Append(" [" + ID + "]");
            return sb.ToString();
        }

        /// <summary>
        /// Helper used for generating unique IDs
        /// </summary>
        private static long nextID = 0;

        /// <summary>
        /// Possible states of the write
        /// </summary>
        public enum WriteState
        {
            /// <summary>
            /// The write is queued and hasn't been performed yet
            /// </summary>
            Queued,
            /// <summary>
            /// The write succeeded
            /// </summary>
            Successful,
            /// <summary>
            /// The write failed
            /// </summary>
            Failed
        }
    }

}
