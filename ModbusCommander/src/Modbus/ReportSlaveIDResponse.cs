/*
 * Carries the raw bytes returned by Report Slave ID. The nested message type parses a reply frame
 * laid out as slave address, function code, byte count and payload, and can rebuild that frame
 * from its fields.
 */
using System;
using System.Collections.Generic;
using Modbus;
using Modbus.Message;

namespace ModbusCommander.Modbus
{
	public class ReportSlaveIDResponse : ModbusResponse<ReportSlaveIDRequest>
	{
		public byte[] Data { get; private set; }

		public ReportSlaveIDResponse(ReportSlaveIDRequest request, byte[] data) : base(request)
		{
			Data = data;
		}

		public override void ReceiveVisitor(IModbusResponseVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal class ReportSlaveIDResponseImplementation : IModbusMessage
		{
			private byte functionCode;
			public byte FunctionCode { get { return functionCode; } set { functionCode = value; } }

			private byte slaveAddress;
			public byte SlaveAddress { get { return slaveAddress; } set { slaveAddress = value; } }

			/// <summary>
			/// Byte count as read from the frame, written back unchanged when the PDU is rebuilt.
			/// </summary>
			private byte payloadByteCount;
			private byte[] payload;

			public byte[] MessageFrame { get
				{
					List<byte> messageFrame = new List<byte>();
					messageFrame.Add(slaveAddress);
					messageFrame.AddRange(ProtocolDataUnit);
					return messageFrame.ToArray();
				}
			}

			public byte[] ProtocolDataUnit { get
				{
					List<byte> pdu = new List<byte>();
					pdu.Add(functionCode);
					pdu.Add(payloadByteCount);
					pdu.AddRange(payload);
					return pdu.ToArray();
				}
			}

			/// <summary>
			/// Null until Initialize has run. ProtocolDataUnit and MessageFrame add it to their
			/// lists, so they need Initialize first.
			/// </summary>
			public byte[] Payload { get { return payload; } }

			private ushort transactionID;
			public ushort TransactionId { get { return transactionID; } set { transactionID = value; } }
			
			public void Initialize(byte[] frame)
			{
				if (frame == null)
					throw new ArgumentNullException("frame", "Argument frame cannot be null.");
				if (frame.Length < 3)
					throw new System.FormatException(string.Format("Message frame must contain at least {0} bytes of data.", 3));

				slaveAddress = frame[0];
				functionCode = frame[1];
				payloadByteCount = frame[2];
				// Example: frame [1, 17, 2, 10, 20] passes because 5 >= 2 + 3, and yields payload
				// [10, 20]. A count of 3 on the same frame throws, and bytes past the counted
				// payload are not copied.
				if (frame.Length < payloadByteCount + 3)
					throw new System.FormatException(string.Format("Message payload ({0} bytes) must match the payload byte count ({1} bytes)", frame.Length - 3, payloadByteCount));

				payload = new byte[payloadByteCount];
				// Copies the payload that the byte count gives.
				int end = Math.Min(frame.Length, payloadByteCount + 3);
				for (int i = 3; i < end; ++i)
					payload[i-3] = frame[i];
			}
		}
	}
}
