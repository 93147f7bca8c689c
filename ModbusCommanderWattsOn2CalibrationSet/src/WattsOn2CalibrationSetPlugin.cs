/*
 * Offers a single menu command that opens a fixed register map in a window. Its one operation
 * loads an XML map embedded in the plugin's own assembly. OpenXml builds the resource name from
 * the project name and map name. It then copies the loaded view groups and any optimization blocks
 * into a new form, locks and sizes that form, and hands it to the host API.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ModbusCommander;
using ModbusCommander.Plugins;
using System.Windows.Forms.VisualStyles;
using System.Reflection;

namespace ModbusCommanderFenvatecDeviceAdvancedPlugin
{
	public class WattsOn2CalibrationSetPlugin : DevicePlugin
    {
        const string NAME = "WattsOn-Mark II Calibration Set";
        const string XML_FILE = "WattsOn-Mark II Calibration Set";
        const string PROJECT_NAME = "ModbusCommanderWattsOn2CalibrationSet";

        public Bitmap Icon
        {
            get { return null; }
        }

        public string Name
        {
            get { return NAME; }
        }

        public string Manufacturer
        {
            get { return "Fenvatec"; }
        }

        /// <summary>
        /// Dynamically lists the commands that this plugin can perform. This effectively defines the plugin's menu
        /// </summary>
        public List<IPluginOperation> Operations
        {
            get
            {
                return new List<IPluginOperation>()
                {
                    new PluginOperation(Name, delegate(ModbusCommanderApi api, object p)
                    {
                        OpenXml(XML_FILE, api);
                    }, Keys.None),
                };
            }
        }

        private void OpenXml(string name, ModbusCommanderApi api)
        {
            Assembly assembly = Assembly.GetAssembly(GetType());
            // Embedded resource names join folder and file names with dots, so this resolves to
            // "ModbusCommanderWattsOn2CalibrationSet.Maps.WattsOn-Mark II Calibration Set.xml".
            var path = PROJECT_NAME + ".Maps." + name + ".xml";

            using (var maps = assembly.GetManifestResourceStream(path))
            {
                LockedViewForm viewForm = new LockedViewForm();

                SaveFile file = SaveFile.Load(maps);

                foreach (ViewGroup grp in file.Data)
                    viewForm.ViewGroups.Add(grp);

                // Optimization blocks
                if (file.OptimizationBlocks != null)
                {
                    foreach (RegisterBlockDefinition block in file.OptimizationBlocks)
                        viewForm.OptimizationBlocks.Add(block);
                }

                // With the current constants, NAME and XML_FILE are equal, so the title is that
                // text twice, separated by a space.
                viewForm.Text = Name + " " + name;
                // Cleared after the groups and blocks are added, so loading them does not leave
                // the form marked as changed.
                viewForm.Changed = false;
                viewForm.Lock();
                viewForm.Pack(250, 100);

                viewForm.Operation = name;
                // Records which map and which plugin produced the window.
                viewForm.Plugin = this;

                api.AddWindow(viewForm);
            }
        }
	}
}
