/*
 * Models a Modbus exception reply to a request and the .NET exception that carries one. The reply
 * keeps the request and the slave's exception code, and builds a readable message from that code.
 * ModbusException takes that message and exposes the reply through Response.
 */
using System;

namespace ModbusCommander.Modbus
{
    public class ExceptionResponse<T> : ModbusResponse<T>, GenericExceptionResponse
        where T : GenericModbusRequest
    {
        #region GenericExceptionResponse Members

        public byte ExceptionCode { get; private set; }

        #endregion

        public ExceptionResponse(T request, byte exceptionCode)
            : base(request)
        {
            this.ExceptionCode = exceptionCode;
        }

        public override void ReceiveVisitor(IModbusResponseVisitor visitor)
        {
            // The cast to the interface makes the visitor's GenericExceptionResponse overload
            // handle this reply, not a plain response overload.
            visitor.Visit((GenericExceptionResponse)this);
        }

        /// <summary>
        /// ModbusException takes its message from here, e.g. "Illegal data address (Modbus
        /// exception code 02)".
        /// </summary>
        public override string ToString()
        {
            string name = ((ModbusExceptionCodes)ExceptionCode).ToString().Replace('_', ' ').ToLowerInvariant();
            // The enum name becomes a phrase: underscores turn into spaces, the text is
            // lower-cased, and the first letter is capitalized. The code is then appended as two
            // hex digits, so code 10 prints as 0A.
            return char.ToUpperInvariant(name[0]) + name.Substring(1) + " (Modbus exception code " + ExceptionCode.ToString("X2") + ")";
        }
    }

    public class ModbusException : Exception
    {
        public GenericExceptionResponse Response { get; private set; }

        /// <summary>
        /// The message is fixed from the response's ToString when the exception is built, and the
        /// response itself stays reachable through Response.
        /// </summary>
        public ModbusException(GenericExceptionResponse response)
            : base(response.ToString())
        {
            this.Response = response;
        }
    }
}
