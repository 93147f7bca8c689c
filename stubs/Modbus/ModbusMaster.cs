// Stand-in for the Modbus master library the program was built against (no registry serves it):
// a master that sends requests to one device over TCP or a serial line (RTU or ASCII) and
// returns its replies. An exception reply throws SlaveException; no reply in time throws
// TimeoutException.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using Modbus.IO;
using Modbus.Message;

namespace Modbus.Device
{
	public interface IModbusMaster : IDisposable
	{
		bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
		bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
		ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
		ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
		void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
		void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
		void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
		void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
		T ExecuteCustomMessage<T>(IModbusMessage request) where T : IModbusMessage, new();
	}

	public class ModbusMaster : IModbusMaster
	{
		private readonly Stream stream;
		private readonly FrameMode mode;
		private readonly IDisposable connection;
		private readonly SerialPort serialPort;
		private ushort transactionId;

		private ModbusMaster(Stream stream, FrameMode mode, IDisposable connection, SerialPort serialPort)
		{
			this.stream = stream;
			this.mode = mode;
			this.connection = connection;
			this.serialPort = serialPort;
			// Milliseconds to wait for each part of a reply.
			stream.ReadTimeout = 1000;
		}

		public static ModbusMaster CreateTcp(TcpClient client)
		{
			return new ModbusMaster(client.GetStream(), FrameMode.Tcp, client, null);
		}

		public static ModbusMaster CreateRtu(SerialPort port)
		{
			return new ModbusMaster(port.BaseStream, FrameMode.Rtu, port, port);
		}

		public static ModbusMaster CreateAscii(SerialPort port)
		{
			return new ModbusMaster(port.BaseStream, FrameMode.Ascii, port, port);
		}

		/// <summary>
		/// No read or write checks its count here, while the library rejects counts outside the
		/// protocol's limits, such as 1 to 125 registers per read, with an ArgumentException.
		/// </summary>
		public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			return ReadBits(slaveAddress, 1, startAddress, numberOfPoints);
		}

		public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			return ReadBits(slaveAddress, 2, startAddress, numberOfPoints);
		}

		public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			return ReadWords(slaveAddress, 3, startAddress, numberOfPoints);
		}

		public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			return ReadWords(slaveAddress, 4, startAddress, numberOfPoints);
		}

		public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
		{
			Execute(slaveAddress, Pdu(5, coilAddress, (ushort)(value ? 0xFF00 : 0)));
		}

		public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
		{
			Execute(slaveAddress, Pdu(6, registerAddress, value));
		}

		public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
		{
			byte[] packed = new byte[(data.Length + 7) / 8];
			for (int i = 0; i < data.Length; i++)
				if (data[i])
					packed[i / 8] |= (byte)(1 << (i % 8));
			Execute(slaveAddress, Pdu(15, startAddress, (ushort)data.Length, packed));
		}

		public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
		{
			byte[] words = new byte[data.Length * 2];
			for (int i = 0; i < data.Length; i++)
			{
				words[i * 2] = (byte)(data[i] >> 8);
				words[i * 2 + 1] = (byte)data[i];
			}
			Execute(slaveAddress, Pdu(16, startAddress, (ushort)data.Length, words));
		}

		public T ExecuteCustomMessage<T>(IModbusMessage request) where T : IModbusMessage, new()
		{
			T response = new T();
			response.Initialize(Execute(request.SlaveAddress, request.ProtocolDataUnit));
			return response;
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		private bool[] ReadBits(byte slaveAddress, byte function, ushort startAddress, ushort count)
		{
			byte[] frame = Execute(slaveAddress, Pdu(function, startAddress, count));
			bool[] bits = new bool[count];
			for (int i = 0; i < count; i++)
				bits[i] = (frame[3 + i / 8] & (1 << (i % 8))) != 0;
			return bits;
		}

		private ushort[] ReadWords(byte slaveAddress, byte function, ushort startAddress, ushort count)
		{
			byte[] frame = Execute(slaveAddress, Pdu(function, startAddress, count));
			ushort[] words = new ushort[count];
			for (int i = 0; i < count; i++)
				words[i] = (ushort)(frame[3 + i * 2] << 8 | frame[4 + i * 2]);
			return words;
		}

		private static byte[] Pdu(byte function, ushort address, ushort value, byte[] data = null)
		{
			int extra = data == null ? 0 : data.Length + 1;
			byte[] pdu = new byte[5 + extra];
			pdu[0] = function;
			pdu[1] = (byte)(address >> 8);
			pdu[2] = (byte)address;
			pdu[3] = (byte)(value >> 8);
			pdu[4] = (byte)value;
			if (data != null)
			{
				pdu[5] = (byte)data.Length;
				Array.Copy(data, 0, pdu, 6, data.Length);
			}
			return pdu;
		}

		/// <summary>
		/// Sends the PDU and returns the reply's frame: the slave address followed by its PDU.
		/// Replies to earlier requests that timed out are skipped.
		/// </summary>
		private byte[] Execute(byte slaveAddress, byte[] pdu)
		{
			// Each request is sent once, so a timeout or IOException reaches the caller at once,
			// whereas the library's transport retries such failures, three times by default,
			// before it throws.
			lock (this)
			{
				if (serialPort != null)
					serialPort.DiscardInBuffer();
				ushort sent = ++transactionId;
				Framing.Write(stream, mode, sent, slaveAddress, pdu);
				while (true)
				{
					ushort received;
					byte[] frame = Framing.Read(stream, mode, false, out received);
					if ((mode == FrameMode.Tcp && received != sent) || frame[0] != slaveAddress)
						continue;
					if (frame[1] == (pdu[0] | 0x80))
						throw new SlaveException(frame[1], frame[2]);
					if (frame[1] != pdu[0])
						throw new IOException("The device answered with function code " + frame[1] + " instead of " + pdu[0] + ".");
					return frame;
				}
			}
		}
	}
}
