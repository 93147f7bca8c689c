using System.ComponentModel;
using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{
    /// <summary>
    /// A button that writes Value to its registers, as an integer, each time it is clicked.
    /// </summary>
    [DataContract]
    [FriendlyName("Button")]
    public class ButtonViewEncoder : IntegerViewEncoder
    {
        [DataMember]
        [DefaultValue(1)]
        [Description("The value written when the button is clicked.")]
        public int Value { get; set; }

        public ButtonViewEncoder()
        {
            Value = 1;
        }
    }
}
