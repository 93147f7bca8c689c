/*
 * Exposes a device plugin with one operation that opens a locked register view built from an XML
 * map embedded in the assembly. Running the operation loads that resource, copies its view groups
 * and any optimization blocks into the form, then hands the form to the host as a new window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ModbusCommander;
using ModbusCommander.Plugins;

namespace ModbusCommanderFenvatecDeviceAdvancedPlugin
{
	public class AdvancedPlugin : DevicePlugin
	{
		public Bitmap Icon { get {return null;}}

		public string Name { get { return "WattsOn-Mark II Advanced"; } }
		public string Manufacturer { get { return "Fenvatec"; } }

		public List<IPluginOperation> Operations
		{
			get
			{
				List<IPluginOperation> operations = new List<IPluginOperation>(12);

				operations.Add(new PluginOperation("Advanced WattsOn-Mark II Registers",
					delegate(ModbusCommanderApi api, Object parameter) {OpenInternalXml("WattsOn Advanced Configuration Registers", api);}, Keys.None));

				return operations;
			}
		}

		private void OpenInternalXml(string name, ModbusCommanderApi api)
		{
			Assembly assembly = Assembly.GetAssembly(typeof(AdvancedPlugin));
			// The resource name joins the namespace, the Maps folder, the operation name and
			// ".xml", so it must match the embedded file's name exactly.
			using(Stream file = assembly.GetManifestResourceStream("ModbusCommanderFenvatecDeviceAdvancedPlugin.Maps." + name + ".xml"))
			{
				LockedViewForm viewForm = new LockedViewForm();

				SaveFile saveFile = SaveFile.Load(file);
				foreach(ViewGroup group in saveFile.Data)
					viewForm.ViewGroups.Add(group);
				// Optimization blocks are optional in a save file, so a null list is skipped.
				if(saveFile.OptimizationBlocks != null)
				{
					foreach(RegisterBlockDefinition optimizationBlock in saveFile.OptimizationBlocks)
						viewForm.OptimizationBlocks.Add(optimizationBlock);
				}

				viewForm.Text = Name + " " + name;
				// Reset after filling the form so the freshly loaded map starts out unmodified.
				viewForm.Changed = false;
				viewForm.Lock();
				viewForm.Pack(250, 100);

				// Records the operation name and source plugin on the window.
				viewForm.Operation = name;
				viewForm.Plugin = this;
				api.AddWindow(viewForm);
			}
		}


	}
}
