/*
 * Represents a successful reply that only confirms its request, and visits as a plain
 * GenericModbusResponse.
 */
namespace ModbusCommander.Modbus
{
    public class GeneralAcknowledgementResponse<T> : ModbusResponse<T>
        where T : GenericModbusRequest
    {
        public GeneralAcknowledgementResponse(T request) : base(request)
        {
        }

        public override void ReceiveVisitor(IModbusResponseVisitor visitor)
        {
            // The cast selects the visitor's general response overload for every acknowledged
            // request type.
            visitor.Visit((GenericModbusResponse)this);
        }
    }
}
