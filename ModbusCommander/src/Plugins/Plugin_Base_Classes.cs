using ModbusCommander;
using NCalc;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander.Plugins {
    public interface Plugin {
        Bitmap Icon { get; }
        string Name { get; }

        List<IPluginOperation> Operations { get; }
    }

    /// <summary>
    /// A device add-on must satisfy both DevicePlugin and Plugin, so it also provides an icon, name
    /// and operations.
    /// </summary>
    public interface DevicePluginV2 : DevicePlugin, Plugin {
        /// <summary>
        /// The group number that the device will be placed into in the device list.
        /// </summary>
        int Group { get; }
    }


    public interface ExpressionPlugin : Plugin {
        /// <summary>
        /// Executed during expression evaluation
        /// </summary>
        List<IExpressionPluginFunction> Functions { get; }
    }

    public interface IExpressionPluginFunction {
        string Name { get; }
        /// <summary>
        /// Called with NCalc's function arguments; the implementation reads the parameters and sets
        /// the result on the same args object.
        /// </summary>
        void Evaluate(FunctionArgs args);
    }

    public interface IPluginOperation : System.IComparable<IPluginOperation>, System.IComparable {
        Bitmap Icon { get; }
        string Name { get; }
        Keys ShortcutKeys { get; }
        /// <summary>
        /// The parameter is optional and defaults to null.
        /// </summary>
        void Execute(ModbusCommanderApi api, object parameter = null);
    }
}
