/*
 * Declares three enum choices, Full, Shorthand and Minimal, valued 0, 1 and 2.
 */
namespace ModbusCommander.ViewEncoders {
    public enum TimeStyle {
        Full,
        Shorthand,
        Minimal
    }
}
