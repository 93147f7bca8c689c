using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ModbusCommander.Modbus;
using ModbusCommander.Plugins;

namespace ModbusCommander
{
	/// <summary>
	/// Safely exposes key functionality of MainForm to plugins.
	/// </summary>
	public interface ModbusCommanderApi
	{
		/// <summary>
		/// Reloads Modbus relevant settings from the registry as parsed into the specified arguments.
		/// </summary>
		/// <param name="args">Modbus settings provided to the delegate attached to the SettingsChanged event.</param>
		void ReloadModbusSettings(SettingsChangedEventArgs args);

		/// <summary>
		/// Notify the Live Watch form that it should refresh the list of registered watches.
		/// </summary>
		void UpdateRegisters();

		/// <summary>
		/// Represents the parent form from which this plugin was loaded from.
		/// </summary>
		Form ParentForm { get; }

		/// <summary>
		/// The Modbus master exported by MainForm.
		/// </summary>
		global::Modbus.Device.IModbusMaster Modbus { get; }

		/// <summary>
		/// The Modbus device address as specified in Modbus Settings.
		/// </summary>
		byte ModbusAddress { get; }

		/// <summary>
		/// Sets whether the Live Watch log polling session is paused or not.
		/// </summary>
		/// <param name="paused">Whether or not to stop or continue Live Watch log polling session.</param>
		void SetPaused(bool paused);

		/// <summary>
		/// Returns a value indicating whether a plugin exists.
		/// </summary>
		/// <param name="name">Name of plugin to find.</param>
		bool ContainsPlugin(string name);

		/// <summary>
		/// Returns a list of plugins.
		/// </summary>
		IList<Plugin> Plugins { get; }

		/// <summary>
		/// The event that is fired when the Modbus settings change.
		/// </summary>
		event EventHandler ModbusSettingsChanged;

		/// <summary>
		/// Registers a form with the main window.
		/// </summary>
		void AddWindow(Form form);
	}

	/// <summary>
	/// Delegate with no arguments, raised when changes are applied.
	/// </summary>
	public delegate void AppliedEventHandler();

	/// <summary>
	/// Event handler delegate type for when modbus settings are applied.
	/// </summary>
	/// <param name="sender">Object, <code>Settings</code> instance, applying setting changes.</param>
	/// <param name="e">Modbus settings. It is up the the consumer to determine if and how settings changed.</param>
	public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

	/// <summary>
	/// Implemented by values that carry an engineering units label.
	/// </summary>
	public interface HasUnits
	{
		string Units { get; set; }
	}

	/// <summary>
	/// A variable that can be unlocked to allow changes and locked to block changes.  This is
	/// typically used by undoable actions to block changes from the user while recording an undo
	/// step.
	/// </summary>
	internal interface ILockable
	{
		bool Locked { get; }
	}

	/// <summary>
	/// Defines what types of registers are supported
	/// </summary>
	public static class RegisterType
	{
		public const byte Coil = 0x01;
		public const byte DiscreteInput = 0x02;
		public const byte HoldingRegister = 0x03;
		public const byte InputRegister = 0x04;
	}

	/// <summary>
	/// Defines possible values for word order.
	/// </summary>
	public enum WordOrderOption
	{
		/// <summary>
		/// Default defers to the global setting; the other two choose a word order explicitly.
		/// </summary>
		Default, MostSignificantFirst, LeastSignificantFirst
	}

	/// <summary>
	/// Defines preference for the display of digit grouping.
	/// </summary>
	public enum DigitGroupingOption
	{
		/// <summary>
		/// Default defers to the global setting rather than meaning false.
		/// </summary>
		Default, False, True
	}

	/// <summary>
	/// Defines preference for the display of engineering units.
	/// </summary>
	public enum EngineeringUnitsOption
	{
		/// <summary>
		/// Default defers to the global setting rather than meaning false.
		/// </summary>
		Default, False, True
	}
}
