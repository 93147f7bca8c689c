// Stand-in for the framing inside the Modbus master library the program was built against (no
// registry serves it). Shared by the library stand-in and the device stand-in: one application
// data unit over TCP (MBAP header), serial RTU (CRC-16) or serial ASCII (LRC).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Modbus.IO
{
	internal enum FrameMode { Tcp, Rtu, Ascii }

	internal static class Framing
	{
		/// <summary>
		/// Writes the unit address and the PDU as one frame.
		/// </summary>
		public static void Write(Stream stream, FrameMode mode, ushort transactionId, byte unit, byte[] pdu)
		{
			byte[] body = new byte[pdu.Length + 1];
			body[0] = unit;
			Array.Copy(pdu, 0, body, 1, pdu.Length);

			byte[] frame;
			if (mode == FrameMode.Tcp)
			{
				frame = new byte[body.Length + 6];
				frame[0] = (byte)(transactionId >> 8);
				frame[1] = (byte)transactionId;
				frame[4] = (byte)(body.Length >> 8);
				frame[5] = (byte)body.Length;
				Array.Copy(body, 0, frame, 6, body.Length);
			}
			else if (mode == FrameMode.Rtu)
			{
				ushort crc = Crc16(body, body.Length);
				frame = new byte[body.Length + 2];
				Array.Copy(body, frame, body.Length);
				frame[body.Length] = (byte)crc;
				frame[body.Length + 1] = (byte)(crc >> 8);
			}
			else
			{
				StringBuilder text = new StringBuilder(":");
				foreach (byte b in body)
					text.Append(b.ToString("X2"));
				text.Append(Lrc(body, body.Length).ToString("X2")).Append("\r\n");
				frame = Encoding.ASCII.GetBytes(text.ToString());
			}
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		/// <summary>
		/// Reads one frame and returns the unit address followed by the PDU. A serial frame's
		/// length follows from its function code, read as a request or as a response.
		/// </summary>
		public static byte[] Read(Stream stream, FrameMode mode, bool request, out ushort transactionId)
		{
			transactionId = 0;
			if (mode == FrameMode.Tcp)
			{
				byte[] header = ReadExactly(stream, 6);
				transactionId = (ushort)(header[0] << 8 | header[1]);
				return ReadExactly(stream, header[4] << 8 | header[5]);
			}
			if (mode == FrameMode.Ascii)
				return ReadAscii(stream);

			MemoryStream body = new MemoryStream();
			byte[] start = ReadExactly(stream, 2);
			body.Write(start, 0, 2);
			byte function = start[1];
			int fixedLength = DataLength(function, request);
			if (fixedLength >= 0)
				body.Write(ReadExactly(stream, fixedLength), 0, fixedLength);
			else
			{
				byte[] head = ReadExactly(stream, -fixedLength);
				body.Write(head, 0, head.Length);
				int count = head[head.Length - 1];
				body.Write(ReadExactly(stream, count), 0, count);
			}
			byte[] data = body.ToArray();
			byte[] crc = ReadExactly(stream, 2);
			if (Crc16(data, data.Length) != (crc[0] | crc[1] << 8))
				throw new IOException("The frame's CRC does not match its contents.");
			return data;
		}

		/// <summary>
		/// A fixed number of data bytes, or minus the number of bytes up to and including a byte
		/// count that the rest follows.
		/// </summary>
		private static int DataLength(byte function, bool request)
		{
			if ((function & 0x80) != 0)
				return 1;
			if (request)
			{
				if (function >= 1 && function <= 6)
					return 4;
				if (function == 15 || function == 16)
					return -5;
				return 0;
			}
			if (function == 5 || function == 6 || function == 15 || function == 16)
				return 4;
			return -1;
		}

		private static byte[] ReadAscii(Stream stream)
		{
			StringBuilder text = new StringBuilder();
			int c;
			do
			{
				c = ReadExactly(stream, 1)[0];
			}
			while (c != ':');
			while ((c = ReadExactly(stream, 1)[0]) != '\n')
				text.Append((char)c);
			string hex = text.ToString().Trim();
			byte[] data = new byte[hex.Length / 2];
			for (int i = 0; i < data.Length; i++)
				data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			if (data.Length < 3 || Lrc(data, data.Length - 1) != data[data.Length - 1])
				throw new IOException("The frame's LRC does not match its contents.");
			Array.Resize(ref data, data.Length - 1);
			return data;
		}

		/// <summary>
		/// Reads exactly count bytes. A read that times out throws TimeoutException, whether the
		/// stream is a serial port or a socket.
		/// </summary>
		public static byte[] ReadExactly(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n;
				try
				{
					n = stream.Read(buffer, read, count - read);
				}
				catch (IOException e)
				{
					SocketException socket = e.InnerException as SocketException;
					// Mono reports a receive timeout as WouldBlock.
					if (socket != null && (socket.SocketErrorCode == SocketError.TimedOut || socket.SocketErrorCode == SocketError.WouldBlock))
						throw new TimeoutException("The device did not answer in time.", e);
					throw;
				}
				if (n <= 0)
					throw new IOException("The connection was closed.");
				read += n;
			}
			return buffer;
		}

		public static ushort Crc16(byte[] data, int count)
		{
			ushort crc = 0xFFFF;
			for (int i = 0; i < count; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return crc;
		}

		public static byte Lrc(byte[] data, int count)
		{
			byte sum = 0;
			for (int i = 0; i < count; i++)
				sum += data[i];
			return (byte)-sum;
		}
	}
}
