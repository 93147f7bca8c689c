/*
 * Runs the main window against the device through a Session and checks the poll and write paths.
 * Views follow the device's registers, and device exceptions and timeouts mark only the views of
 * the affected registers. Pausing stops reads but not writes, and edits go out with the request
 * that fits their register type. It also checks how polled registers are grouped into blocks,
 * including the 125-register split for locked forms, and that polling and writing work over a
 * serial line in RTU and ASCII.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;
using Xunit;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// The main window's polling and write path against the device stand-in.
    /// </summary>
    public class PollingTests
    {
        [Fact]
        public void ViewsShowTheDeviceRegistersAndFollowThem()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[5] = 1234;
                FixedViewForm form = session.Open(Session.Register(5, new SignedDecimalStringViewEncoder()));
                ViewControl view = Session.ControlOf(form, 0);
                // The first wait shows the initial read; the second shows that a later poll picks
                // up the change.
                Ui.WaitFor(() => Session.TextOf(view), t => t == "1,234");

                session.Device.HoldingRegisters[5] = 42;
                Ui.WaitFor(() => Session.TextOf(view), t => t == "42");
            }
        }

        [Fact]
        public void ADeviceExceptionShowsOnTheViewsOfThoseRegistersOnly()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[1] = 7;
                // Register 2000 fails with exception 02, while register 1 in the same window still
                // reads without error.
                FixedViewForm form = session.Open(Session.Register(1, new SignedDecimalStringViewEncoder()), Session.Register(2000, new SignedDecimalStringViewEncoder()));
                Ui.WaitFor(() => Session.ErrorOf(Session.ControlOf(form, 1)), e => e == "Illegal data address (Modbus exception code 02)");
                Assert.Equal("7", Session.TextOf(Session.ControlOf(form, 0)));
                Assert.Equal("", Session.ErrorOf(Session.ControlOf(form, 0)));
            }
        }

        [Fact]
        public void ATimeoutShowsOnTheViewsUntilTheDeviceAnswers()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[3] = 9;
                // With the address at 7 the requests go unanswered and the timeout message shows.
                // Back at 1 the device answers, and the error clears.
                Ui.Run(() => SettingsFile.Instance.ModbusAddress = 7);
                FixedViewForm form = session.Open(Session.Register(3, new SignedDecimalStringViewEncoder()));
                ViewControl view = Session.ControlOf(form, 0);
                Ui.WaitFor(() => Session.ErrorOf(view), e => e == "The device did not answer in time.");

                Ui.Run(() => SettingsFile.Instance.ModbusAddress = 1);
                Ui.WaitFor(() => Session.TextOf(view), t => t == "9");
                Assert.Equal("", Session.ErrorOf(view));
            }
        }

        [Fact]
        public void PausingStopsPollingButNotWriting()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[4] = 1;
                FixedViewForm form = session.Open(Session.Register(4, new SignedDecimalStringViewEncoder()), Session.Register(5, new SignedDecimalStringViewEncoder()));
                ViewControl view = Session.ControlOf(form, 0);
                // Both text boxes are kept so their Enabled state can be checked after the write.
                TextBox box = Ui.Run(() => view.Controls.OfType<TextBox>().First());
                TextBox other = Ui.Run(() => Session.ControlOf(form, 1).Controls.OfType<TextBox>().First());
                Ui.WaitFor(() => Session.TextOf(view), t => t == "1");

                Ui.Run(() => session.Main.SetPaused(true));
                // The register changes only after pausing, and the view is checked well after
                // that, so a poll during either sleep would have shown 2.
                System.Threading.Thread.Sleep(1500);
                session.Device.HoldingRegisters[4] = 2;
                System.Threading.Thread.Sleep(2500);
                // The view keeps what it showed, and stays editable.
                Assert.Equal(new object[] { "1", true }, Ui.Run(() => new object[] { box.Text, box.Enabled }));
                Commit(box, "7");
                // The write reaches the device even while polling is paused.
                Ui.WaitFor(() => session.Device.HoldingRegisters[4], v => v == 7);
                // The written view waits for its next read; the others stay as they were.
                Ui.WaitFor(() => box.Enabled, enabled => !enabled);
                Assert.True(Ui.Run(() => other.Enabled));

                Ui.Run(() => session.Main.SetPaused(false));
                session.Device.HoldingRegisters[4] = 8;
                // After resuming, polling picks up the device's value again.
                Ui.WaitFor(() => Session.TextOf(view), t => t == "8");
            }
        }

        /// <summary>
        /// Types the text into the box and leaves it, which commits the edit as pressing Return
        /// does.
        /// </summary>
        private static void Commit(TextBox box, string text)
        {
            Ui.Run(() =>
            {
                box.Text = text;
                // OnLostFocus is protected on Control, so it is raised through reflection.
                typeof(Control).GetMethod("OnLostFocus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
            });
        }

        [Fact]
        public void EditsAreWrittenWithTheRequestOfTheirRegisters()
        {
            using (Session session = new Session())
            {
                ButtonViewEncoder button = new ButtonViewEncoder();
                button.Value = 300;
                // The coil view is one register of type Coil at 10; the button's Value of 300 is
                // what a click writes to register 20.
                FixedViewForm form = session.Open(Session.Register(10, new BooleanViewEncoder(), 1, RegisterType.Coil), Session.Register(20, button));

                Ui.Run(() => Session.ControlOf(form, 0).Controls.OfType<CheckBox>().First().Checked = true);
                // Each write is checked on the device itself: the coil at 10, then holding
                // register 20.
                Ui.WaitFor(() => session.Device.Coils[10], c => c);

                Ui.Run(() => Session.ControlOf(form, 1).Controls.OfType<Button>().First().PerformClick());
                Ui.WaitFor(() => session.Device.HoldingRegisters[20], v => v == 300);
            }
        }

        [Fact]
        public void AValueThatDoesNotEncodeOrAWriteTheDeviceRefusesShowsOnTheView()
        {
            using (Session session = new Session())
            {
                FixedViewForm form = session.Open(Session.Register(6, new SignedDecimalStringViewEncoder()), Session.Register(3000, new ButtonViewEncoder()));
                ViewControl text = Session.ControlOf(form, 0);
                Ui.WaitFor(() => Session.TextOf(text), t => t == "0");
                Commit(Ui.Run(() => text.Controls.OfType<TextBox>().First()), "abc");
                // The text fails to parse, so the error shows at once and nothing is sent, which
                // is why register 6 is still 0 below.
                Assert.Equal("The value could not be parsed.", Session.ErrorOf(text));

                ViewControl refused = Session.ControlOf(form, 1);
                Ui.Run(() => refused.Controls.OfType<Button>().First().PerformClick());
                // The device refuses a write to register 3000 with exception 02, and the message
                // shows on the button's view.
                Ui.WaitFor(() => Session.ErrorOf(refused), e => e == "Illegal data address (Modbus exception code 02)");
                Assert.Equal(0, session.Device.HoldingRegisters[6]);
            }
        }

        [Fact]
        public void TheBlockListFollowsThePolledBlocks()
        {
            using (Session session = new Session())
            {
                // The view at 0 covers two registers and the view at 2 is adjacent, so one block
                // covers 0 to 2. Register 2000, 0x07D0, gets its own block, and that block fails.
                FixedViewForm form = session.Open(Session.Register(0, new SignedDecimalStringViewEncoder(), 2), Session.Register(2, new SignedDecimalStringViewEncoder()), Session.Register(2000, new SignedDecimalStringViewEncoder()));
                Func<string> rows = session.BlockList();
                Ui.WaitFor(rows, r => r == "Holding Registers [0x0000 to 0x0002] ok; Holding Register [0x07D0] failed: Illegal data address (Modbus exception code 02)");

                // Removing the third view of the first tab drops its block from the list.
                Ui.Run(() => ((ViewTabPage)form.Controls.OfType<TabControl>().First().TabPages[0]).Views.RemoveAt(2));
                Ui.WaitFor(rows, r => r == "Holding Registers [0x0000 to 0x0002] ok");
            }
        }

        [Fact]
        public void ALockedFormReadsItsOptimizationBlocksInBlocksOfAtMost125()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[200] = 5;
                LockedViewForm form = Ui.Run(() =>
                {
                    LockedViewForm locked = new LockedViewForm();
                    ViewGroup group = new ViewGroup("Group 1");
                    group.Views.Add(Session.Register(200, new SignedDecimalStringViewEncoder()));
                    locked.ViewGroups.Add(group);
                    // One optimization block of 300 registers is read as 125 + 125 + 50: 0 to 124
                    // (0x7C), 125 to 249 (0x7D to 0xF9) and 250 to 299 (0xFA to 0x12B). 125 is the
                    // most holding registers one Modbus read may return.
                    locked.OptimizationBlocks.Add(new RegisterBlockDefinition(0, 300, RegisterType.HoldingRegister));
                    session.Main.AddWindow(locked);
                    return locked;
                });
                Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 0)), t => t == "5");
                Ui.WaitFor(session.BlockList(), r => r == "Holding Registers [0x0000 to 0x007C] ok; Holding Registers [0x007D to 0x00F9] ok; Holding Registers [0x00FA to 0x012B] ok");
            }
        }

        [Fact]
        public void ChoosingAnItemOfADropDownWritesItOnce()
        {
            using (Session session = new Session())
            {
                EnumerationViewEncoder logging = new EnumerationViewEncoder();
                logging.TextCodes = new System.Collections.Generic.Dictionary<int, string> { { 0, "Off" }, { 1, "On" } };
                FixedViewForm form = session.Open(Session.Register(4, logging));
                int writes = 0;
                // Counts the writes the form raises, so a polled change to the box can be told
                // apart from a user's choice.
                Ui.Run(() => form.RegisterChanged += (s, write) => writes++);
                ComboBox box = Ui.Run(() => Session.ControlOf(form, 0).Controls.OfType<ComboBox>().First());
                // The first poll shows register 4 at 0 as "Off".
                Ui.WaitFor(() => box.Text, t => t == "Off");

                Ui.Run(() => box.SelectedIndex = 1);
                Ui.WaitFor(() => session.Device.HoldingRegisters[4], v => v == 1);
                // A polled value is shown, not written back, and the view is not being edited.
                session.Device.HoldingRegisters[4] = 0;
                Ui.WaitFor(() => box.Text, t => t == "Off");
                // Only the user's choice was written; showing the polled 0 raised no further
                // write.
                Assert.Equal(1, writes);
                Assert.Equal(RegisterViewControl.ViewState.NORMAL, Ui.Run(() => ((RegisterViewControl)Session.ControlOf(form, 0)).State));
            }
        }

        [Theory]
        [InlineData(SettingsFile.ModbusSerialProtocol.RTU)]
        [InlineData(SettingsFile.ModbusSerialProtocol.ASCII)]
        public void ViewsPollAndWriteOverASerialLine(SettingsFile.ModbusSerialProtocol protocol)
        {
            // The pty pair gives two connected serial ends: the device listens on one, and the
            // program's serial settings name the other.
            using (PtyPair pty = new PtyPair())
            using (Session session = new Session())
            {
                ModbusDevice.ModbusDevice device = new ModbusDevice.ModbusDevice(1, 100);
                // The last argument selects ASCII framing when the theory runs ASCII, and RTU
                // otherwise.
                device.StartSerial(pty.DeviceEnd, 9600, protocol == SettingsFile.ModbusSerialProtocol.ASCII);
                try
                {
                    device.HoldingRegisters[8] = 88;
                    Ui.Run(() =>
                    {
                        SettingsFile.Instance.Mode = SettingsFile.CommunicationMode.Serial;
                        SettingsFile.Instance.Serial = new SettingsFile.SerialSettings() { Port = pty.ProgramEnd, Protocol = protocol, BaudRate = 9600, StopBits = System.IO.Ports.StopBits.One };
                    });
                    FixedViewForm form = session.Open(Session.Register(8, new SignedDecimalStringViewEncoder()), Session.Register(9, new ButtonViewEncoder()));
                    Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 0)), t => t == "88");
                    Ui.Run(() => Session.ControlOf(form, 1).Controls.OfType<Button>().First().PerformClick());
                    // A button view with no Value set writes 1.
                    Ui.WaitFor(() => device.HoldingRegisters[9], v => v == 1);
                }
                finally
                {
                    device.Stop();
                }
            }
        }
    }
}
