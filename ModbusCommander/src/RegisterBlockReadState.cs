/*
 * Describes one register block's progress in a read or write cycle, as immutable snapshots built
 * by named factory methods. Each factory starts from the same all-cleared defaults and sets only
 * the flags, try count, exception or data for its case. A new state replaces the old one rather
 * than changing it, so a snapshot never carries the results of an earlier step.
 */
using System;

namespace ModbusCommander
{
    /// <summary>
    /// Setters are private, so the only way to get a state is a factory, and a published state
    /// never changes afterwards.
    /// </summary>
    public class RegisterBlockReadState
    {
        public RegisterBlockDefinition Definition { get; private set; }

        /// <summary>
        /// Set only by FreshState, which marks a block that has not been read or written yet.
        /// </summary>
        public bool Fresh { get; private set; }
        public bool PreviousReadSuccessful { get; private set; }
        public bool PreviousWriteSuccessful { get; private set; }

        public bool CurrentlyReading { get; private set; }
        public bool CurrentlyWriting { get; private set; }
        /// <summary>
        /// Zero except in the reading and writing states, where it defaults to 1; values above 1
        /// mark retries.
        /// </summary>
        public int CurrentTry { get; private set; }

        public Exception PreviousReadException { get; private set; }
        public Exception PreviousWriteException { get; private set; }

        /// <summary>
        /// Null unless the two-argument ReadSuccessfulState supplied the values read.
        /// </summary>
        public ushort[] Data { get; private set; }

        private RegisterBlockReadState(RegisterBlockDefinition def)
        {
            Definition = def;

            Fresh = false;
            PreviousReadSuccessful = false;
            PreviousWriteSuccessful = false;
            PreviousReadException = null;
            PreviousWriteException= null;

            CurrentlyReading = false;
            CurrentlyWriting = false;
            CurrentTry = 0;

            Data = null;
        }

        public static RegisterBlockReadState FreshState(RegisterBlockDefinition def)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.Fresh = true;
            return state;
        }

        /// <summary>
        /// The try count is stored as given without checks; RegisterBlockView shows counts above 1
        /// as "[2nd try...]" and so on.
        /// </summary>
        public static RegisterBlockReadState ReadingState(RegisterBlockDefinition def, int currentTry = 1)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.CurrentlyReading = true;
            state.CurrentTry = currentTry;
            return state;
        }

        public static RegisterBlockReadState WritingState(RegisterBlockDefinition def, int currentTry = 1)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.CurrentlyWriting = true;
            state.CurrentTry = currentTry;
            return state;
        }

        public static RegisterBlockReadState ReadSuccessfulState(RegisterBlockDefinition def)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.PreviousReadSuccessful = true;
            return state;
        }
        
        public static RegisterBlockReadState ReadSuccessfulState(RegisterBlockDefinition def, ushort[] data)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.PreviousReadSuccessful = true;
            state.Data = data;
            return state;
        }

        public static RegisterBlockReadState WriteSuccessfulState(RegisterBlockDefinition def)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.PreviousWriteSuccessful = true;
            return state;
        }

        /// <summary>
        /// The explicit false repeats the constructor default; what marks the failure is the stored
        /// exception, which RegisterBlockView uses for its error icon and tooltip.
        /// </summary>
        public static RegisterBlockReadState ReadFailedState(RegisterBlockDefinition def, Exception exception)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.PreviousReadSuccessful = false;
            state.PreviousReadException = exception;
            return state;
        }

        public static RegisterBlockReadState WriteFailedState(RegisterBlockDefinition def, Exception exception)
        {
            RegisterBlockReadState state = new RegisterBlockReadState(def);
            state.PreviousWriteSuccessful = false;
            state.PreviousWriteException = exception;
            return state;
        }
    }
}
