using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Modbus;
using System.Drawing;

namespace ModbusCommander
{
	/// <summary>
	/// Form designed to view and control a single Modbus device
	/// </summary>
	public class StandAloneViewerForm : FixedViewForm
	{
		/// <summary>
		/// All the Stand Alone Forms that are open
		/// </summary>
		private static List<StandAloneViewerForm> forms;

		/// <summary>
		/// Gets a collection of all the Stand Alone Forms that are open
		/// </summary>
		public static IList<StandAloneViewerForm> Forms
		{
			get
			{
				return forms;
			}
		}

		/// <summary>
		/// Keep track of StandAloneVIewerForm
		/// </summary>
		static StandAloneViewerForm()
		{
			forms = new List<StandAloneViewerForm>();
		}

		/// <summary>
		/// The timer to automate updating the data on the form
		/// </summary>
		private Timer updateTimer = new Timer();

		/// <summary>
		/// Holds true while a read is in progress
		/// </summary>
		private bool reading = false;
		private readonly object readingLock = new object();

		/// <summary>
		/// Is the modbus slave supporting the write multiple registers command
		/// </summary>
		private bool supportsWriteMultiple = true;

		/// <summary>
		/// Delegate method to read and write registers from the Modbus device
		/// </summary>
		private ModbusDelegate modbusDelegate = null;

		/// <summary>
		/// C# interface to read and write the associated Modbus device
		/// </summary>
		public ModbusDelegate Interface
		{
			get
			{
				return modbusDelegate;
			}

			set
			{
				modbusDelegate = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the amount of time between updates.
		/// </summary>
		public int UpdateTimer
		{
			get
			{
				return updateTimer.Interval;
			}
			set
			{
				updateTimer.Interval = value;
			}
		}
		
		/// <summary>
		/// Creates a Standalone viewer form
		/// </summary>
		/// <param name="name">The name of the view, displayed in its title bar</param>
		/// <param name="groups">The groups to display on the form</param>
		public StandAloneViewerForm(string name, IList<ViewGroup> groups)
		{
			InitializeComponent();

			// Set tab view name
			Text = name;

			if (SettingsFile.Instance == null)
				SettingsFile.Load();

			// Merge view tabs into local locator list
			foreach (ViewGroup group in groups)
				ViewGroups.Add(group);
			Changed = false;


			// Setup timer to auto updata
			updateTimer.Interval = 1000;
			// A tick while a read still holds the reading flag returns at once, so a slow device
			// skips updates instead of queuing them.
			updateTimer.Tick += (s, e) => Read();
			updateTimer.Start();

			// Every constructed form stays in the static Forms list until Dispose removes it, so
			// other code can reach all open viewers.
			forms.Add(this);

			RegisterChanged += OnRegisterChanged;

			// Reads once at construction so values appear without waiting for the first 1000 ms
			// tick.
			Read();
		}

		protected override void Dispose(bool disposing)
		{
			// The timer is stopped before the form leaves the list so no further tick starts a
			// read on a form being torn down.
			updateTimer.Stop();
			forms.Remove(this);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the duplicate and overlapping  register blocks required to display the currently selected view group
		/// </summary>
		/// <returns>The register block bounary definitions required to read all the data on the view group</returns>
		private RegisterBlockDefinitionCollection GetRegisterBlocks(ViewGroup viewGroup = null)
		{
			// With no argument the active group is used; if there is still none, an empty
			// collection is returned and nothing is read.
			if (viewGroup == null)
				viewGroup = ActiveViewGroup;

			RegisterBlockDefinitionCollection blocks = new RegisterBlockDefinitionCollection();

			if (viewGroup == null)
				return blocks;

			// No merging is done in this loop; each view's blocks are added as the view returns
			// them.
			foreach (View v in viewGroup)
			{
				foreach (RegisterBlockDefinition block in v.RequiredRegisters())
					blocks.Add(block);
			}

			return blocks;
		}
		
		/// <summary>
		/// Reads the specified registers from the device
		/// </summary>
		/// <param name="registers">The registers desired to be read</param>
		/// <returns>The data read for each register block</returns>
		public DataBlockCollection ReadRegisters(RegisterBlockDefinitionCollection registers)
		{
			DataBlockCollection data = new DataBlockCollection();
			
			// A null worker runs the read on the calling thread with no progress reports. If
			// another read holds the reading flag, BlockingRead returns at once and the collection
			// comes back empty.
			BlockingRead(null, registers, data);		
			
			return data;
		}

		/// <summary>
		/// Reads the visible registers currently displayed on the current tab outside of the user interface thread
		/// </summary>
		private void Read()
		{
			RegisterBlockDefinitionCollection registers = GetRegisterBlocks();

			DataBlockCollection data = new DataBlockCollection();

			// Dont read new values if previous not complete
			if (reading)
				return;

			// Read blocks in background thread
			BackgroundWorker worker = new BackgroundWorker();
			// data is filled on the worker thread and only handed to UpdateData from
			// RunWorkerCompleted, which BackgroundWorker raises on the thread that started it.
			worker.DoWork += (s, e) => BlockingRead((BackgroundWorker)s, registers, data);
			worker.WorkerReportsProgress = true;
			worker.RunWorkerAsync();
		
			// Update views when completed reading
			worker.RunWorkerCompleted += (s, e) =>
			{
				UpdateData(data);
			};
		}

		/// <summary>
		/// Triggered when the user changes the value of a register.
		/// </summary>
		/// <param name="sender">The object that appened the event</param>
		/// <param name="write">The write that the user has made</param>
		private void OnRegisterChanged(object sender, RegisterWrite write)
		{
			BackgroundWorker worker = new BackgroundWorker();
			// Each edit gets its own worker; BlockingWrite sets the write's State and Exception
			// before the completed handler passes it to the views.
			worker.DoWork += (s, e) => BlockingWrite((BackgroundWorker)s, write);
			worker.WorkerReportsProgress = true;
			worker.RunWorkerAsync();

			worker.RunWorkerCompleted += (s, e) =>
			{
				UpdateData(write);
			};		
		}

		/// <summary>
		/// Reads data and updates the Data Bock colleciton ( Use RunWorkerAsync() )
		/// </summary>
		/// <param name="registers">The register blocks to read</param>
		/// <remarks>This method does not update the user interface. Use UpdateData( DataBlockCollection block) to do so once finished reading</remarks>
		private void BlockingRead(BackgroundWorker worker, RegisterBlockDefinitionCollection registers, DataBlockCollection data)
		{
			lock (readingLock) // Protect against multiple threads: the check and the set are one step
			{
				if (reading == true)
					return;

				reading = true;
			}

			foreach (RegisterBlockDefinition block in registers)
			{
				// offset and length walk through the block chunk by chunk, while d holds the whole
				// block indexed from block.Address.
				UInt16 length = block.Length;
				UInt16 offset = block.Address;
				UInt16[] d = new UInt16[block.Length];

				// tries counts timeouts for the whole block and is not reset after a successful
				// chunk, so two timeouts anywhere in the block end it.
				int tries = 0;
				const int maxTries = 2;
				Exception ex = null;

				// Each request asks for at most 125 items, the most registers one Modbus read may
				// return; coils and inputs are chunked the same way. Example: 300 items at address
				// 1000 are read as 1000+125, 1125+125, 1250+50.
				while (length > 0)
				{
					// Get the maximum number of registers we can read in a single pass
					UInt16 read = length > 125 ? (UInt16)125 : length;

					// Create a register block definition
					RegisterBlockDefinition subBlock = new RegisterBlockDefinition(offset, read, block.FunctionCode);

					try
					{					
						// Send update on which registers are currently being requested
						if (worker != null)
							worker.ReportProgress(0, RegisterBlockReadState.ReadingState(subBlock, (tries + 1)));

						// read_data is copied into d at subBlock.Address - block.Address; for the
						// third chunk in the example above that is index 250.
						ushort[] read_data;
						// Codes 3 and 4 return registers; codes 1 and 2 return bits, stored as 0
						// or 1 so every block yields ushort values.
						if(subBlock.FunctionCode == RegisterType.HoldingRegister) // Read Holding Registers
						{
							read_data = modbusDelegate.ReadHoldingRegisters(subBlock.Address, subBlock.Length);
						}
						else if(subBlock.FunctionCode == RegisterType.InputRegister) // Read Input Registers
						{
							read_data = modbusDelegate.ReadInputRegisters(subBlock.Address, subBlock.Length);
						}
						else if(subBlock.FunctionCode == RegisterType.Coil) // Read Coils
						{
							bool[] coils = modbusDelegate.ReadCoils(subBlock.Address, subBlock.Length);
							read_data = new ushort[coils.Length];
							for (int i = 0; i < coils.Length; i++)
								read_data[i] = (ushort)(coils[i] ? 1 : 0);

						}
						else if(subBlock.FunctionCode == RegisterType.DiscreteInput) // Read Inputs
						{
							bool[] inputs = modbusDelegate.ReadInputs(subBlock.Address, subBlock.Length);
							read_data = new ushort[inputs.Length];
							for (int i = 0; i < inputs.Length; i++)
								read_data[i] = (ushort)(inputs[i] ? 1 : 0);
						}
						else // InvalidOperation
						{
							// Any other function code lands in the general catch below, which
							// fails the block without retrying.
							throw new InvalidOperationException("Cannot read a register with function code " + subBlock.FunctionCode);
						}

						// Copy read data to large data block
						Array.Copy(read_data, 0, d, subBlock.Address - block.Address, read);

						// Send update on which registers are currently being requested
						if (worker != null)
							worker.ReportProgress(100, RegisterBlockReadState.ReadSuccessfulState(subBlock));

						// Increment to next block
						offset += read;
						// A timeout skips these two lines, so the same chunk is requested again on
						// the next pass.
						length -= read;
					}
					catch (TimeoutException)
					{
						// If timed out, increment number of attempts
						tries++;

						// After maxTries timeouts the rest of the block is abandoned, and the
						// block's DataBlock carries the exception instead of the values read so
						// far.
						if (tries >= maxTries)
						{
							// Return what we can, report timeout to the user
							ex = new TimeoutException("Reading of register block " + subBlock + " timed out after " + tries + " tries.");
							if (worker != null)
								worker.ReportProgress(0, RegisterBlockReadState.ReadFailedState(subBlock, ex));

							System.Console.WriteLine(ex.Message);

							// End reading sequence
							break;
						}
					}
					catch (SlaveException se)
					{
						// Report Modbus errors
						ex = new SlaveException("Read of register block " + subBlock + " reported an exception: " + SlaveExceptionString(subBlock, se));

						// Send alert to UI
						if (worker != null)
							worker.ReportProgress(50, RegisterBlockReadState.ReadFailedState(subBlock, ex));

						// Console
						System.Console.WriteLine("Failed: " + se.Message);

						// End reading sequence
						break;
					}
					catch (Exception e)
					{
						// Add error to return array
						if (worker != null)
							worker.ReportProgress(0, RegisterBlockReadState.ReadFailedState(subBlock, e));

						// Console
						System.Console.WriteLine("Failed: " + e.Message);

						ex = e;

						// End reading sequence
						break;
					}
				}

				//Add to return collection, if errors have been thown return the attempted registers, and the exception
				if (ex != null)
					data.Add(new DataBlock(block, ex));
				else
					data.Add(new DataBlock(block, d));
			}

			// Failures are caught per block, so each block in registers adds exactly one DataBlock
			// to data before the flag is cleared.
			reading = false;
		}

		/// <summary>
		/// Handles blocking writes to the device given a registerwrite state
		/// </summary>
		/// <remarks>Use Run Worker Async</remarks>
		public void BlockingWrite(BackgroundWorker worker, RegisterWrite write)
		{
			Exception ex = null;

			int tries = 0;
			const int maxTries = 2;

			// Timeouts use up attempts. A slave exception 01 while multiple writes are enabled
			// does not: it switches to single writes and loops again.
			while (tries < maxTries)
			{
				System.Console.Write("Writing ");
				foreach (ushort a in write.Values)
					System.Console.Write(a.ToString("X4"));
				System.Console.Write(" to " + write.Definition + "... ");

				try
				{
					// worker is used without a null check, so this method needs a BackgroundWorker
					// with WorkerReportsProgress set, or ReportProgress throws.
					worker.ReportProgress(0);


					// Execute write
					if(write.Definition.FunctionCode == RegisterType.Coil) // Write Coils
					{
						// Any non-zero value becomes true; coils are written from the same ushort
						// array used for registers.
						bool[] values = new bool[write.Values.Length];
						for (int i = 0; i < write.Values.Length; i++)
							values[i] = write.Values[i] != 0;

						// Can we use a write multiple register statement or do we need to write individial registers
						if (supportsWriteMultiple)
						{
							modbusDelegate.WriteMultipleCoils(write.Definition.Address, values);
						}
						else
						{
							// definitions[i] is paired with write.Values[i], so Values must hold
							// at least as many entries as the definition has registers.
							RegisterDefinition[] definitions = write.Definition.GetRegisters();
							for (int i = 0; i < definitions.Length; i++)
							{
								modbusDelegate.WriteSingleCoil(definitions[i].Address, write.Values[i] != 0);
							}
						}
					}
					else if(write.Definition.FunctionCode == RegisterType.HoldingRegister) // Write Regsiters
					{

						// Can we use a write multiple register statement or do we need to write individial registers
						if (supportsWriteMultiple)
						{
							modbusDelegate.WriteMultipleRegisters(write.Definition.Address, write.Values);
						}
						else
						{
							RegisterDefinition[] definitions = write.Definition.GetRegisters();
							for (int i = 0; i < definitions.Length; i++)
							{
								modbusDelegate.WriteSingleRegister(definitions[i].Address, write.Values[i]);
							}
						}
					}
					else // invalid operation
					{
						// Only coil (1) and holding register (3) definitions are written; any
						// other code fails without retry.
						throw new InvalidOperationException("Can not write to " + RegisterBlockDefinition.FunctionCodeTypeName(write.Definition.FunctionCode) + "s");
					}

					worker.ReportProgress(100);
					System.Console.WriteLine("Completed.");

					// State is set only on success or on final failure; a timeout that is retried
					// leaves it unchanged.
					write.State = RegisterWrite.WriteState.Successful;

					return;
				}
				catch (TimeoutException)
				{
					// If timed out, increment number of attempts
					tries++;
					if (tries >= maxTries)
					{
						// Return what we can, report timeout to the user
						ex = new TimeoutException("Write of register " + write.Definition + " timed out after " + tries + " tries.");
						System.Console.WriteLine(ex.Message);

						write.State = RegisterWrite.WriteState.Failed;
						write.Exception = ex;

						// End reading sequence
						break;
					}
				}
				catch (SlaveException se)
				{
					// supportsWriteMultiple belongs to this form and is never set back to true, so
					// every later write from the form goes straight to single writes.
					if (se.SlaveExceptionCode == (byte)Modbus.ModbusExceptionCodes.ILLEGAL_FUNCTION && supportsWriteMultiple) // Exception code 01, Device does not support write multiple commands
					{
						// Switch to write individual coil/register for each value
						supportsWriteMultiple = false;

						// Repeat Write
						continue;
					}


					worker.ReportProgress(50);

					// Report Modbus errors
					ex = new SlaveException("Write of register block " + write.Definition + " reported an exception: " + SlaveExceptionString(write.Definition, se));

					System.Console.WriteLine("Failed: " + ex.Message);

					// Send alert to UI..
					write.State = RegisterWrite.WriteState.Failed;
					write.Exception = ex;

					break;
				}
				catch(Exception e)
				{
					worker.ReportProgress(50);
					System.Console.WriteLine("Failed: " + e.Message);

					// Send alert to UI..
					write.State = RegisterWrite.WriteState.Failed;
					write.Exception = e;

					ex = e;

					break;
				}
			}
		}

		/// <summary>
		/// Given a slave exception, return a descriptive string
		/// </summary>
		/// <param name="e">The exception</param>
		/// <returns>The descriptive string</returns>
		private string SlaveExceptionString(RegisterBlockDefinition block, SlaveException e)
		{
			string result;

			// Known codes get a hex suffix, e.g. code 10 ends with "(Modbus Exception Code 0A)".
			// Unlisted codes return early in decimal with no suffix.
			switch (e.SlaveExceptionCode)
			{
				case 01:
					// An error response has the high bit of the function code set; masking with
					// 0x7F gives back the request code, e.g. 0x83 gives 3.
					result = "Illegal function code.\r\nFunction Code " + (e.FunctionCode & 0x7F) + " is not supported on this device.";
					break;
				case 02:
					result = "Illegal data address.";

					// The last address is Address + Length - 1; a block of 10 at 100 names 100 and
					// 109 before conversion.
					if (block.Length > 1)
						result += "\r\nSome or all of the registers between addresses " + RegisterBlockDefinition.ModbusRegisterAddress(block.Address, block.FunctionCode) + " and " + RegisterBlockDefinition.ModbusRegisterAddress(block.Address + block.Length - 1, block.FunctionCode) + " are not valid for this device.";
					else
						result += "\r\nThe register address " + RegisterBlockDefinition.ModbusRegisterAddress(block.Address, block.FunctionCode) + " is not valid on this device.";

					break;
				case 03:
					result = "Illegal data value.";
					break;
				case 04:
					result = "Slave device failure.";
					break;
				case 05:
					result = "Acknowledged.\r\nThe device received and is processing the request, but it may take some time.";
					break;
				case 06:
					result = "Slave device busy.";
					break;
				case 08:
					result = "Memory parity error.";
					break;
				case 0xA:
					result = "Gateway path unavailable.\r\nA gateway device between this machine and the modbus device may be overloaded.";
					break;
				case 0xB:
					result = "Gateway target device failed to respond.\r\nA gateway device between this machine and the modbus device relayed the message, but the modbus device did not respond.";
					break;
				default:
					return "Exception Code " + e.SlaveExceptionCode;
			}

			result += " (Modbus Exception Code " + e.SlaveExceptionCode.ToString("X2") + ")";

			return result;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// StandAloneViewerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 442);
			this.Name = "StandAloneViewerForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
