/*
 * Issues the Report Slave ID function by handing a hand-built message to the master's
 * custom-message call, then wraps the returned payload bytes in a ReportSlaveIDResponse. The
 * nested message type frames the request as the slave address followed by a PDU that holds only
 * the function code. Slave exceptions are mapped as in the other requests: a gateway no-response
 * code becomes a TimeoutException, and any other code becomes a ModbusException carrying an
 * exception response.
 */
using System;
using System.Collections.Generic;
using Modbus.Message;

namespace ModbusCommander.Modbus
{
	public class ReportSlaveIDRequest : ModbusRequest<ReportSlaveIDResponse>
	{
		public const byte Code = 0x11;

		public override byte FunctionCode { get { return Code; } }

		public override ReportSlaveIDResponse Execute(ModbusProtocol master, byte modbusAddress)
		{
			var message = new ReportSlaveIDRequestImplementation(modbusAddress);
			try
			{
				// The response message type parses the reply frame in its Initialize. Its Payload
				// holds only the bytes after the byte count.
				var response = master.MasterDevice.ExecuteCustomMessage<ReportSlaveIDResponse.ReportSlaveIDResponseImplementation>(message);
				return new ReportSlaveIDResponse(this, response.Payload);
			}
			catch (global::Modbus.SlaveException e)
			{
				if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
					throw new System.TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
				else
					throw new ModbusException(new ExceptionResponse<ReportSlaveIDRequest>(this, e.SlaveExceptionCode));
			}
		}

		public override void ReceiveVisitor(IModbusRequestVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal class ReportSlaveIDRequestImplementation : IModbusMessage
		{
			private byte functionCode;
			public byte FunctionCode { get { return functionCode; } set { functionCode = value; } }

			private byte slaveAddress;
			public byte SlaveAddress { get { return slaveAddress; } set { slaveAddress = value; } }

			/// <summary>
			/// Example: slave address 5 gives the frame [5, 0x11], with no data bytes after the
			/// function code.
			/// </summary>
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
					return pdu.ToArray();
				}
			}

			private ushort transactionID;
			public ushort TransactionId { get { return transactionID; } set { transactionID = value; } }
			
			/// <summary>
			/// Needs at least the address and function code bytes, and any further bytes are
			/// ignored.
			/// </summary>
			public void Initialize(byte[] frame)
			{
				if (frame == null)
					throw new ArgumentNullException("frame", "Argument frame cannot be null.");
				if (frame.Length < 2)
					throw new System.FormatException(string.Format("Message frame must contain at least {0} bytes of data.", 2));

				slaveAddress = frame[0];
				functionCode = frame[1];
			}

			public ReportSlaveIDRequestImplementation(byte slaveAddress)
			{
				this.slaveAddress = slaveAddress;
				this.functionCode = ReportSlaveIDRequest.Code;
			}
		}
	}
}
