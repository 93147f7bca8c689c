using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander.Plugins
{
	/// <summary>
	/// A menu operation for a plugin which has no explicit support for any highlighted device.
	/// </summary>
	public class PluginOperation : IPluginOperation
	{
		/// <summary>
		/// Handlers receive the application API and an optional parameter from the caller.
		/// </summary>
		public delegate void OperationHandler(ModbusCommanderApi api, object parameter = null);

		public event OperationHandler OperationExecuted;

		public Bitmap Icon { get; set; }
		public string Name { get; set; }
		public Keys ShortcutKeys { get; set; }

		/// <summary>
		/// The icon-less form passes a null icon.
		/// </summary>
		public PluginOperation(string name, OperationHandler handler = null,
			Keys shortcutKeys = Keys.None) : this(null, name, handler, shortcutKeys)
		{
		}

		public PluginOperation(Bitmap icon, string name, OperationHandler handler = null, 
			Keys shortcutKeys = Keys.None)
		{
			this.Icon = icon;
			this.Name = name;
			this.ShortcutKeys = shortcutKeys;
			if (handler != null)
				OperationExecuted += handler;
		}

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		public void Execute(ModbusCommanderApi api, object parameter = null)
		{
			if (OperationExecuted != null)
				OperationExecuted(api, parameter);
		}

		/// <summary>
		/// Operations sort by name using the culture-sensitive string comparison.
		/// </summary>
		int IComparable<IPluginOperation>.CompareTo(IPluginOperation other)
		{
			return Name.CompareTo(other.Name);
		}

		public int CompareTo(object obj)
		{
			// Compares against the other object's ToString, so a non-operation can be compared by
			// its text; a null argument throws.
			return Name.CompareTo(obj.ToString());
		}
	}

	/// <summary>
	/// A menu operation which can be added to the main window's menus (I.E. "Advanced", "File", "Tools", "Window", and "Help").
	/// </summary>
	public class PluginScriptOperation : IPluginOperation
	{
		public delegate void OperationHandler(ModbusCommanderApi api, object parameter = null);

		public event OperationHandler OperationExecuted;

		public Bitmap Icon { get { return null; } }
		public string Name { get; set; }
		public Keys ShortcutKeys { get; set; }

		public PluginScriptOperation(string name, OperationHandler handler = null,
			Keys shortcutKeys = Keys.None)
		{
			this.Name = name;
			this.ShortcutKeys = shortcutKeys;
			if (handler != null)
				OperationExecuted += handler;
		}

		public void Execute(ModbusCommanderApi api, object parameter = null)
		{
			if (OperationExecuted != null)
				OperationExecuted(api, parameter);
		}

		int IComparable<IPluginOperation>.CompareTo(IPluginOperation other)
		{
			return Name.CompareTo(other.Name);
		}

		public int CompareTo(object obj)
		{
			return Name.CompareTo(obj.ToString());
		}
	}

	/// <summary>
	/// Object which can be displayed in the Plugin Console and the Send Script menu to cause
	/// plugins to have different functionality based on the parameters entered by the user through
	/// the Plugin Console.  Examples of command line arguments may follow the mold "if called with
	/// argument foo, execute operation bar".
	/// </summary>
	public class PluginCliOperation : IPluginOperation
	{
		public delegate void OperationHandler(ModbusCommanderApi api, object parameter = null);

		public event OperationHandler OperationExecuted;

		public Bitmap Icon { get; set; }
		public string Name { get; set; }
		public Keys ShortcutKeys { get; set; }

		public PluginCliOperation(string name, OperationHandler handler = null,
			Keys shortcutKeys = Keys.None) : this(null, name, handler, shortcutKeys)
		{
		}

		public PluginCliOperation(Bitmap icon, string name, OperationHandler handler = null,
			Keys shortcutKeys = Keys.None)
		{
			this.Icon = icon;
			this.Name = name;
			this.ShortcutKeys = shortcutKeys;
			if (handler != null)
				OperationExecuted += handler;
		}

		public void Execute(ModbusCommanderApi api, object parameter = null)
		{
			if (OperationExecuted != null)
				OperationExecuted(api, parameter);
		}

		int IComparable<IPluginOperation>.CompareTo(IPluginOperation other)
		{
			return Name.CompareTo(other.Name);
		}

		public int CompareTo(object obj)
		{
			return Name.CompareTo(obj.ToString());
		}
	}

	/// <summary>
	/// Menu operation HMI plugins can use to separate operations into groups, such as "Favorites" or
	/// "Components".  The implementations are up to the specific plugin.
	/// </summary>
	public class PluginOperationSeparator : IPluginOperation
	{
		public Bitmap Icon { get { return null; } }
		public string Name { get { return "--"; } }
		public Keys ShortcutKeys { get { return Keys.None; } }
		public void Execute(ModbusCommanderApi api, object parameter = null)
		{
			return;
		}

		int IComparable<IPluginOperation>.CompareTo(IPluginOperation other)
		{
			return Name.CompareTo(other.Name);
		}

		public int CompareTo(object obj)
		{
			return Name.CompareTo(obj.ToString());
		}
	}
}
