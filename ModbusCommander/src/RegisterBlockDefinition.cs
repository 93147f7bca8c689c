/*
 * Describes a contiguous Modbus address range (start address, count and function code) with an
 * optional override Modbus address, and provides the range arithmetic used to combine and cut such
 * blocks. Contains, Overlaps and AdjacentTo compare two blocks only when their function code and
 * override match. Merge builds the spanning block, and Split returns what remains after a
 * contained block is cut out. The properties have private setters, so every operation returns a
 * new instance. A block can also expand into per-address RegisterDefinition objects, build the
 * matching read request, and format itself through the configured address format.
 */
using System;
using System.Runtime.Serialization;
using ModbusCommander.Modbus;

namespace ModbusCommander
{
    [DataContract]
    public class RegisterBlockDefinition
    {
        #region Fields and Getters/Setters
        [DataMember] public ushort Address { get; private set; }
        [DataMember] public ushort Length { get; private set; }
        [DataMember] public byte FunctionCode { get; private set; }
        [DataMember] public byte? OverrideModbusAddress { get; private set; }

        /// <summary>
        /// Last address in the block: Address 100 with Length 10 gives 109. The ushort cast wraps,
        /// so Length 0 at Address 0 yields 65535.
        /// </summary>
        public ushort EndAddress { get { return (ushort)(Address + Length - 1); } }
        /// <summary>
        /// True for the three register function codes (holding, input, read/write multiple); coils
        /// and discrete inputs give false.
        /// </summary>
        public bool IsRegister { get { return FunctionCode == (byte)Modbus.Function.ReadHoldingRegisters || FunctionCode == (byte)Modbus.Function.ReadInputRegisters || FunctionCode == (byte)Modbus.Function.ReadWriteMultipleRegisters; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to a single holding register at address 0.
        /// </summary>
        public RegisterBlockDefinition()
            : this(0,1, (byte)Function.ReadHoldingRegisters)
        {
        }

        public RegisterBlockDefinition(ushort address, ushort length, byte functionCode)
        {
            Address = address;
            Length = length;
            FunctionCode = functionCode;
            // Null means no override. Comparisons treat null as a value that matches only another
            // null.
            OverrideModbusAddress = null;
        }

        public RegisterBlockDefinition(ushort address, ushort length, byte functionCode, byte? modbusAddress)
        {
            Address = address;
            Length = length;
            FunctionCode = functionCode;
            OverrideModbusAddress = modbusAddress;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Expands the block into one RegisterDefinition per address, in address order; Length 0
        /// gives an empty array.
        /// </summary>
        public RegisterDefinition[] GetRegisters()
        {
            RegisterDefinition[] registers = new RegisterDefinition[Length];
            for (int i = 0; i < Length; i++)
                registers[i] = new RegisterDefinition((ushort)(Address + i), FunctionCode);
            return registers;
        }

        public ReadRequest CreateReadRequest()
        {
            // Only the four plain read function codes get a request. Any other code, including
            // read/write multiple registers, returns null, so callers must check.
            switch ((Modbus.Function)FunctionCode)
            {
                case Modbus.Function.ReadCoils: return new ReadCoilsRequest(this);
                case Modbus.Function.ReadDiscreteInputs: return new ReadDiscreteInputsRequest(this);
                case Modbus.Function.ReadHoldingRegisters: return new ReadHoldingRegistersRequest(this);
                case Modbus.Function.ReadInputRegisters: return new ReadInputRegistersRequest(this);
                default: return null;
            }
        }

        /// <summary>
        /// Sums are computed as int, so they do not wrap. 100/10 covers 100..109, and 105/5 ends at
        /// 110 &lt;= 110, so it is contained.
        /// </summary>
        public bool Contains(RegisterBlockDefinition block)
        {
            return OverrideModbusAddress == block.OverrideModbusAddress &&
                   FunctionCode == block.FunctionCode && 
                   block.Address >= Address && 
                   block.Address + block.Length <= Address + Length;
        }

        public bool Overlaps(RegisterBlockDefinition block)
        {
            if (FunctionCode != block.FunctionCode || OverrideModbusAddress != block.OverrideModbusAddress)
                return false;

            // The upper bound is Address + Length, one past the last address, so blocks that
            // merely touch also count: 100/10 and 110/5 overlap here although they share no
            // address.
            return (block.Address >= Address && block.Address <= Address + Length) ||
                   (Address >= block.Address && Address <= block.Address + block.Length);
        }

        public bool AdjacentTo(RegisterBlockDefinition block)
        {
            if (FunctionCode != block.FunctionCode || OverrideModbusAddress != block.OverrideModbusAddress)
                return false;

            // Only exact touching counts: 100/10 and 110/5 are adjacent, but 100/10 and 111/5 are
            // not.
            return block.Address + block.Length == Address ||
                   Address + Length == block.Address;
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            // Objects of any other type become null through as and so compare unequal.
            return Equals(o as RegisterBlockDefinition);
        }

        public bool Equals(RegisterBlockDefinition def)
        {
            if (def == null)
                return false;

            return OverrideModbusAddress == def.OverrideModbusAddress &&
                    FunctionCode == def.FunctionCode && 
                    Address == def.Address && 
                    Length == def.Length;
        }

        /// <summary>
        /// Puts the function code in the top byte, Address shifted left 8, Length in the low bits,
        /// then ORs in the override. The fields share bits, so unequal blocks can collide, but
        /// equal blocks always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            int override_hash = FunctionCode.GetHashCode() << 24 | 
                                Address.GetHashCode() << 8 | 
                                Length.GetHashCode();
            return (OverrideModbusAddress ?? 0) | override_hash;
        }

        /// <summary>
        /// Returns the smallest block spanning both, whether or not they overlap: 100/10 with
        /// 105/10 gives 100/15, while 100/2 with 200/2 gives 100/102, gap included. Throws when the
        /// function code or override differ.
        /// </summary>
        public RegisterBlockDefinition Merge(RegisterBlockDefinition block)
        {
            if (FunctionCode != block.FunctionCode || OverrideModbusAddress != block.OverrideModbusAddress)
                throw new InvalidOperationException("Can not merge two blocks with different function codes.");

            ushort start = Address;
            ushort end = (ushort)(Address + Length - 1);

            if (block.Address < start)
                start = block.Address;
            if ((block.Address + block.Length - 1) > end)
                end = (ushort)(block.Address + block.Length - 1);

            return new RegisterBlockDefinition(start, (ushort)(end - start + 1), FunctionCode, OverrideModbusAddress);
        }

        /// <summary>
        /// Returns the pieces left after removing a contained block: none, one piece when the cut
        /// touches either end, or two around a middle cut. Gives null when block is not contained.
        /// Example: 100/10 minus 103/2 gives 100/3 and 105/5.
        /// </summary>
        public RegisterBlockDefinition[] Split(RegisterBlockDefinition block)
        {
            if (!Contains(block))
                return null;

            // Given containment, equal length means the same range, so nothing remains.
            if (block.Length == Length)
                return new RegisterBlockDefinition[0];
            else if (block.Address == Address && block.Length < Length)
                return new RegisterBlockDefinition[] { 
                    new RegisterBlockDefinition((ushort)(Address + block.Length), (ushort)(Length - block.Length), FunctionCode, OverrideModbusAddress) 
                };
            else if ((Address + Length) == (block.Address + block.Length))
                return new RegisterBlockDefinition[] { 
                    new RegisterBlockDefinition(Address, (ushort)(Length - block.Length), FunctionCode, OverrideModbusAddress) 
                };
            else
                return new RegisterBlockDefinition[] {
                    new RegisterBlockDefinition(Address, (ushort)(block.Address - Address), FunctionCode, OverrideModbusAddress),
                    new RegisterBlockDefinition((ushort)(block.Address + block.Length), (ushort)(Address + Length - block.Address - block.Length), FunctionCode, OverrideModbusAddress),
                };
        }
        #endregion

        #region ToString and Static Helper Functions
        /// <summary>
        /// Formats through the application-wide ModbusAddressFormat setting, which also receives
        /// the function code.
        /// </summary>
        public static string ModbusRegisterAddress(int address, byte functionCode = (byte)Function.ReadHoldingRegisters)
        {
            return SettingsFile.Instance.ModbusAddressFormat.Format(address, functionCode);
        }

        /// <summary>
        /// Read/write multiple registers displays as a holding register; unknown codes give an
        /// empty string.
        /// </summary>
        public static string FunctionCodeTypeName(byte functionCode)
        {
            switch ((Function)functionCode)
            {
                case Function.ReadCoils: return "Coil";
                case Function.ReadDiscreteInputs: return "Discrete Input";
                case Function.ReadHoldingRegisters:
                case Function.ReadWriteMultipleRegisters: return "Holding Register";
                case Function.ReadInputRegisters: return "Input Register";
                default: return "";
            }
        }

        public override string ToString()
        {
            string modbus_address = "";
            // An override is written before the address with a dot, at both ends of a range.
            if (OverrideModbusAddress.HasValue)
                modbus_address = OverrideModbusAddress.Value + ".";

            // Multi-address blocks pluralise the type name and show the first to last address;
            // single ones show one address.
            if (Length > 1)
                return FunctionCodeTypeName(FunctionCode) + "s [" + modbus_address + ModbusRegisterAddress(Address, FunctionCode) + " to " + modbus_address + ModbusRegisterAddress(Address + Length - 1, FunctionCode) + "]";
            else
                return FunctionCodeTypeName(FunctionCode) + " [" + modbus_address + ModbusRegisterAddress(Address, FunctionCode) + "]";
        }
        #endregion
    }

    /// <summary>
    /// Adds the data to write to a read range tagged with the read/write multiple registers code.
    /// The override stays null because the three-argument base constructor is used.
    /// </summary>
    public class ReadWriteRegisterBlockDefinition : RegisterBlockDefinition
    {
        public ushort WriteAddress { get; private set; }
        public ushort[] WriteData { get; private set; }
        public ReadWriteRegisterBlockDefinition(ushort readAddress, ushort readLength, ushort writeAddress, ushort[] writeData)
            : base(readAddress, readLength, (byte)Function.ReadWriteMultipleRegisters)
        {
            WriteAddress = writeAddress;
            WriteData = writeData;
        }
    }
}
