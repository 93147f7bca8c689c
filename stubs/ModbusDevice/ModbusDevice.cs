// Stand-in for a Modbus device: a slave with an in-memory register bank that answers one unit
// address over TCP or a serial line (RTU or ASCII). It serves functions 1 to 6, 15, 16 and 17;
// an address past its bank gets exception 02 and any other function exception 01.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Modbus.IO;

namespace ModbusDevice
{
	public class ModbusDevice
	{
		public byte Unit { get; private set; }
		public bool[] Coils { get; private set; }
		public bool[] DiscreteInputs { get; private set; }
		public ushort[] HoldingRegisters { get; private set; }
		public ushort[] InputRegisters { get; private set; }

		private TcpListener listener;
		private readonly List<IDisposable> connections = new List<IDisposable>();

		public ModbusDevice(byte unit, int size)
		{
			Unit = unit;
			Coils = new bool[size];
			DiscreteInputs = new bool[size];
			HoldingRegisters = new ushort[size];
			InputRegisters = new ushort[size];
		}

		/// <summary>
		/// Listens on the loopback port (0 takes a free one) and returns the port.
		/// </summary>
		public int StartTcp(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Run(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (connections)
						connections.Add(client);
					Run(() => Serve(client.GetStream(), FrameMode.Tcp));
				}
			});
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void StartSerial(string portName, int baudRate, bool ascii)
		{
			SerialPort port = new SerialPort(portName, baudRate);
			port.Open();
			lock (connections)
				connections.Add(port);
			Run(() => Serve(port.BaseStream, ascii ? FrameMode.Ascii : FrameMode.Rtu));
		}

		public void Stop()
		{
			if (listener != null)
				listener.Stop();
			lock (connections)
				foreach (IDisposable connection in connections)
					connection.Dispose();
		}

		private static void Run(ThreadStart body)
		{
			new Thread(() =>
			{
				try { body(); }
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		private void Serve(Stream stream, FrameMode mode)
		{
			while (true)
			{
				ushort transactionId;
				byte[] frame;
				try
				{
					frame = Framing.Read(stream, mode, true, out transactionId);
				}
				catch (FormatException)
				{
					continue;
				}
				catch (IOException)
				{
					if (mode == FrameMode.Tcp)
						throw;
					continue;
				}
				// A frame for unit 0, the standard's broadcast address, is skipped here unless
				// Unit is 0, whereas the standard has a device carry out broadcast writes without
				// replying.
				if (frame.Length < 2 || frame[0] != Unit)
					continue;
				byte[] pdu = new byte[frame.Length - 1];
				Array.Copy(frame, 1, pdu, 0, pdu.Length);
				Framing.Write(stream, mode, transactionId, Unit, Process(pdu));
			}
		}

		/// <summary>
		/// Answers one request PDU with a reply PDU.
		/// </summary>
		public byte[] Process(byte[] pdu)
		{
			byte function = pdu[0];
			lock (this)
			{
				if (function == 17)
				{
					byte[] text = Encoding.ASCII.GetBytes("Modbus device stand-in");
					byte[] reply = new byte[text.Length + 4];
					reply[0] = function;
					reply[1] = (byte)(text.Length + 2);
					reply[2] = Unit;
					reply[3] = 0xFF;
					Array.Copy(text, 0, reply, 4, text.Length);
					return reply;
				}
				if (function < 1 || (function > 6 && function != 15 && function != 16) || pdu.Length < 5)
					return new byte[] { (byte)(function | 0x80), 1 };

				int address = pdu[1] << 8 | pdu[2];
				int value = pdu[3] << 8 | pdu[4];
				int count = function == 5 || function == 6 ? 1 : value;
				int size = function == 1 || function == 2 || function == 5 || function == 15 ? Coils.Length : HoldingRegisters.Length;
				// The standard answers a quantity outside its range, such as more than 125
				// registers per read, with exception 03; this stub only checks the count against
				// its bank and returns 02, and it does not compare the byte count of functions 15
				// and 16 with the quantity.
				if (count < 1 || address + count > size)
					return new byte[] { (byte)(function | 0x80), 2 };

				switch (function)
				{
					case 1:
						return Bits(function, Coils, address, count);
					case 2:
						return Bits(function, DiscreteInputs, address, count);
					case 3:
						return Words(function, HoldingRegisters, address, count);
					case 4:
						return Words(function, InputRegisters, address, count);
					case 5:
						// The standard answers a value other than 0xFF00 or 0x0000 with exception
						// 03, but this stub stores any such value as off.
						Coils[address] = value == 0xFF00;
						break;
					case 6:
						HoldingRegisters[address] = (ushort)value;
						break;
					case 15:
						for (int i = 0; i < count; i++)
							Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
						break;
					case 16:
						for (int i = 0; i < count; i++)
							HoldingRegisters[address + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
						break;
				}
				byte[] echo = new byte[5];
				Array.Copy(pdu, echo, 5);
				return echo;
			}
		}

		private static byte[] Bits(byte function, bool[] bank, int address, int count)
		{
			byte[] reply = new byte[2 + (count + 7) / 8];
			reply[0] = function;
			reply[1] = (byte)(reply.Length - 2);
			for (int i = 0; i < count; i++)
				if (bank[address + i])
					reply[2 + i / 8] |= (byte)(1 << (i % 8));
			return reply;
		}

		private static byte[] Words(byte function, ushort[] bank, int address, int count)
		{
			byte[] reply = new byte[2 + count * 2];
			reply[0] = function;
			reply[1] = (byte)(count * 2);
			for (int i = 0; i < count; i++)
			{
				reply[2 + i * 2] = (byte)(bank[address + i] >> 8);
				reply[3 + i * 2] = (byte)bank[address + i];
			}
			return reply;
		}

		/// <summary>
		/// ModbusDevice.exe (--tcp PORT | --rtu SERIALPORT | --ascii SERIALPORT) [--unit N]
		/// [--size N] [--baud N]
		/// </summary>
		public static int Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for (int i = 0; i + 1 < args.Length; i += 2)
				options[args[i]] = args[i + 1];
			string value;
			ModbusDevice device = new ModbusDevice(
				byte.Parse(options.TryGetValue("--unit", out value) ? value : "1"),
				int.Parse(options.TryGetValue("--size", out value) ? value : "1000"));
			int baud = int.Parse(options.TryGetValue("--baud", out value) ? value : "9600");

			if (options.TryGetValue("--tcp", out value))
				Console.WriteLine("Listening on TCP port " + device.StartTcp(int.Parse(value)));
			else if (options.TryGetValue("--rtu", out value) || options.TryGetValue("--ascii", out value))
			{
				device.StartSerial(value, baud, options.ContainsKey("--ascii"));
				Console.WriteLine("Serving " + (options.ContainsKey("--ascii") ? "ASCII" : "RTU") + " on " + value);
			}
			else
			{
				Console.WriteLine("Usage: ModbusDevice.exe (--tcp PORT | --rtu SERIALPORT | --ascii SERIALPORT) [--unit N] [--size N] [--baud N]");
				return 2;
			}
			Console.WriteLine("Unit " + device.Unit + ", " + device.HoldingRegisters.Length + " of each kind of register. Ctrl+C stops.");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
