using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;
using Xunit;

namespace ModbusCommander.Tests
{
    public class ViewFormTests
    {
        /// <summary>
        /// Waits for the dialog that the action opens, lets the test fill it in, and presses the
        /// button with the given result.
        /// </summary>
        internal static void Answer<T>(Action open, Action<T> fill, DialogResult press = DialogResult.OK) where T : Form
        {
            // Begin rather than Run: the open action shows a modal dialog and does not return
            // until that dialog closes.
            Ui.Begin(open);
            // Only a visible form of type T counts, so a hidden instance of the same type is
            // skipped.
            T dialog = Ui.WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault(d => d.Visible), d => d != null);
            Ui.Run(() =>
            {
                fill(dialog);
                // The button is searched through all nested controls, as it may sit inside a
                // panel; the first one with the wanted DialogResult is pressed.
                AllControls(dialog).OfType<Button>().First(b => b.DialogResult == press).PerformClick();
            });
            // Waiting for the dialog to hide lets the modal call return before the test goes on.
            Ui.WaitFor(() => dialog.Visible, visible => !visible);
        }

        /// <summary>
        /// Yields depth first: each child, then all of that child's descendants, before its next
        /// sibling.
        /// </summary>
        internal static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in AllControls(child))
                    yield return grandchild;
            }
        }

        /// <summary>
        /// Matches a context menu item by its shown text; First throws if no item has that text.
        /// </summary>
        private static ToolStripItem MenuItem(ViewControl control, string text)
        {
            return control.ContextMenuStrip.Items.OfType<ToolStripItem>().First(i => i.Text == text);
        }

        private static ViewTabPage Tab(FixedViewForm form)
        {
            // The first tab page is cast to ViewTabPage because that type carries the Views list
            // the tests check.
            return (ViewTabPage)form.Controls.OfType<TabControl>().First().TabPages[0];
        }

        private static void Mouse(Control control, string method, int x, int y)
        {
            // Calls the protected OnMouse handler through reflection, so the control reacts as to
            // a left button at (x, y) in its own coordinates, without moving the real pointer.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void AWorkspaceSavesAndOpensTheSame()
        {
            using (Session session = new Session())
            {
                HexadecimalStringViewEncoder hex = new HexadecimalStringViewEncoder();
                hex.HexadecimalIndicator = "h";
                hex.IndicatorAfterValue = true;
                hex.ReadOnly = true;
                RegisterView register = Session.Register(1, hex, 2);
                register.Label = "Gain";
                register.Description = @"{\rtf1\ansi Gain of the input.\par}";
                register.AdditionalData = new Dictionary<string, string>() { { "TextBoxViewControl_Width", "300" } };
                // At scale 1 by 1 the view is placed at (40, 60), which GetScaledLocation(1, 1)
                // must give back after reopening.
                register.MoveTo(40, 60, 1, 1);
                FixedViewForm form = session.Open(register);
                Ui.Run(() =>
                {
                    ViewGroup second = new ViewGroup("Second");
                    // A second group with an expression view makes the workspace carry two groups
                    // and two kinds of view.
                    second.Views.Add(new ExpressionView("int(0) * 2", new Point(0, 30), new DynamicViewEncoder(), "Twice"));
                    form.ViewGroups.Add(second);
                });
                string path = Path.GetTempFileName();
                try
                {
                    Ui.Run(() => session.Main.SaveWorkspace(path));
                    Ui.Run(() => session.Main.OpenWorkspace(path));
                    // The reopened form is the last FixedViewForm in OpenForms, after the one
                    // opened by the session.
                    FixedViewForm opened = Ui.Run(() => Application.OpenForms.OfType<FixedViewForm>().Last());

                    // The reopened form is titled with the file's name and starts unchanged.
                    Assert.Equal(new object[] { Path.GetFileName(path), false, "Group 1", "Second" },
                        Ui.Run(() => new object[] { opened.Text, opened.Changed, opened.ViewGroups[0].Name, opened.ViewGroups[1].Name }));
                    RegisterView view = (RegisterView)Ui.Run(() => opened.ViewGroups[0].Views[0]);
                    HexadecimalStringViewEncoder encoder = (HexadecimalStringViewEncoder)view.Encoder;
                    // The description, the extra width field, the location and all three encoder
                    // options must survive the round trip.
                    Assert.Equal(new object[] { "Gain", register.Description, "300", new Point(40, 60), "h", true, true, register.Register },
                        new object[] { view.Label, view.Description, view.AdditionalData["TextBoxViewControl_Width"], view.GetScaledLocation(1, 1), encoder.HexadecimalIndicator, encoder.IndicatorAfterValue, encoder.ReadOnly, view.Register });
                    ExpressionView twice = (ExpressionView)Ui.Run(() => opened.ViewGroups[1].Views[0]);
                    Assert.Equal("int(0) * 2", twice.Expression);
                    Assert.IsType<DynamicViewEncoder>(twice.Encoder);

                    ViewControl control = Session.ControlOf(opened, 0);
                    // Width 300 comes from the TextBoxViewControl_Width field and ReadOnly from
                    // the encoder, so the reloaded settings reach the control as well as the view.
                    Assert.Equal(new object[] { 300, new Point(40, 60), true },
                        Ui.Run(() => new object[] { control.Width, control.Location, control.Controls.OfType<TextBox>().First().ReadOnly }));
                }
                finally
                {
                    // Deletes the temporary workspace file even when an assertion fails.
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void AViewFileSavesAndLoadsATabsViews()
        {
            string path = Path.GetTempFileName();
            try
            {
                ViewFile file = new ViewFile();
                file.Views = new List<View> { Session.Register(7, new FixedPointStringViewEncoder(3), 2), new ExpressionView("uint(7) / 2", new Point(0, 30), new DynamicViewEncoder(), "Half") };
                ViewFile.Save(path, file);
                List<View> views = ViewFile.Load(path).Views;
                // Register passes RegisterType.HoldingRegister as the function, and 3 stands in
                // that place here; the expression view keeps its text and its (0, 30) location.
                Assert.Equal(new object[] { new RegisterBlockDefinition(7, 2, 3), 3, "uint(7) / 2", new Point(0, 30) },
                    new object[] { ((RegisterView)views[0]).Register, ((FixedPointStringViewEncoder)views[0].Encoder).DecimalPlaces, ((ExpressionView)views[1]).Expression, views[1].GetScaledLocation(1, 1) });
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheToolBarAddsRegisterViewsEachBelowTheLastAtItsNextAddress()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[3] = 0x2A;
                FixedViewForm form = session.Open();
                // The toolbar's third item is taken as the add-register button.
                ToolStripItem addRegister = Ui.Run(() => form.Controls.OfType<ToolStrip>().First().Items[2]);

                // Cancel on the first dialog must add no view.
                Answer<AddRegisterViewBox>(() => addRegister.PerformClick(), dialog => { }, DialogResult.Cancel);
                Assert.Equal(0, Ui.Run(() => Tab(form).Views.Count));

                Answer<AddRegisterViewBox>(() => addRegister.PerformClick(), dialog =>
                {
                    TextBox address = (TextBox)dialog.Controls.Find("addressTextBox", true)[0];
                    address.Text = "zz";
                    // An address that does not parse must disable the add button before a valid
                    // one is typed.
                    Assert.False(dialog.Controls.Find("addButton", true)[0].Enabled);
                    address.Text = "1";
                    ((ComboBox)dialog.Controls.Find("lengthComboBox", true)[0]).SelectedIndex = 1;
                    ComboBox format = dialog.Controls.OfType<ComboBox>().First();
                    // The format is found by its Name property, read through reflection, so the
                    // list's item type need not be known here.
                    format.SelectedIndex = format.Items.Cast<object>().ToList().FindIndex(f => f.GetType().GetProperty("Name").GetValue(f).Equals("Hexadecimal"));
                });
                Answer<AddRegisterViewBox>(() => addRegister.PerformClick(), dialog =>
                {
                    // The first view covers registers 1 and 2, so the dialog proposes the next
                    // address, 3, written in hexadecimal.
                    Assert.Equal("0x0003", dialog.Controls.Find("addressTextBox", true)[0].Text);
                    ((TextBox)dialog.Controls.Find("labelTextBox", true)[0]).Text = "Answer";
                    ((CheckBox)dialog.Controls.Find("writableCheckBox", true)[0]).Checked = false;
                });
                // The new view takes the last one's format as a copy: the last stays editable.
                Assert.Equal(new[] { false, true }, Ui.Run(() => Tab(form).Views.Select(v => v.Encoder.ReadOnly).ToArray()));

                RegisterView added = (RegisterView)Ui.Run(() => Tab(form).Views[1]);
                // The added view keeps the length 2 and the hexadecimal format from the last view,
                // and the group now holds two views.
                Assert.Equal(new object[] { "Answer", new RegisterBlockDefinition(3, 2, 3), typeof(HexadecimalStringViewEncoder), 2 },
                    new object[] { added.Label, added.Register, added.Encoder.GetType(), Ui.Run(() => form.ViewGroups[0].Views.Count) });
                ViewControl first = Session.ControlOf(form, 0);
                ViewControl second = Session.ControlOf(form, 1);
                // Each added control is placed 2 pixels below the bottom of the one before.
                Assert.Equal(Ui.Run(() => first.Bottom + 2), Ui.Run(() => second.Top));
                // Registers 3 and 4 hold 0x2A and 0, read as one value with register 3 as the high
                // word: 0x002A0000.
                Ui.WaitFor(() => Session.TextOf(second), t => t == "0x002A0000");
            }
        }

        [Fact]
        public void ANewViewGetsItsOwnCopyOfTheLastViewsTexts()
        {
            using (Session session = new Session())
            {
                FixedViewForm form = session.Open();
                ToolStripItem addRegister = Ui.Run(() => form.Controls.OfType<ToolStrip>().First().Items[2]);
                Answer<AddRegisterViewBox>(() => addRegister.PerformClick(), dialog =>
                {
                    ComboBox format = dialog.Controls.OfType<ComboBox>().First();
                    // Picks the Enumeration format for the first view by its name.
                    format.SelectedIndex = format.Items.Cast<object>().ToList().FindIndex(f => f.GetType().GetProperty("Name").GetValue(f).Equals("Enumeration"));
                });
                // Gives the first view three text codes through its Format Options dialog.
                Answer<TextFormatEditor>(() => MenuItem(Session.ControlOf(form, 0), "Format Options").PerformClick(),
                    dialog => ((EnumerationStringViewEncoder)dialog.Encoder).TextCodes.AddRange(new[] { "Off", "Manual", "Auto" }));
                // The second view takes the last view's format, codes included.
                Answer<AddRegisterViewBox>(() => addRegister.PerformClick(), dialog => { });
                // Changing the second view's code at index 1 must leave the first view's list
                // alone.
                Answer<TextFormatEditor>(() => MenuItem(Session.ControlOf(form, 1), "Format Options").PerformClick(),
                    dialog => ((EnumerationStringViewEncoder)dialog.Encoder).TextCodes[1] = "One");

                // The first view still reads "Off Manual Auto", so the two encoders do not share
                // one list.
                Assert.Equal(new[] { "Off Manual Auto", "Off One Auto" },
                    Ui.Run(() => Tab(form).Views.Select(v => string.Join(" ", ((EnumerationStringViewEncoder)v.Encoder).TextCodes)).ToArray()));
            }
        }

        [Fact]
        public void ClosingAChangedViewFormOffersToSaveIt()
        {
            using (Session session = new Session())
            {
                FixedViewForm form = session.Open(Session.Register(2, new SignedDecimalStringViewEncoder()));
                // The same form is closed twice: Cancel keeps it open, so the No pass still has a
                // form to close.
                foreach (string answer in new[] { "Cancel", "No" })
                {
                    // Set only after Close returns, which it does not do while the question is
                    // shown.
                    bool closeReturned = false;
                    Ui.Begin(() => { form.Close(); closeReturned = true; });
                    // The question is the other visible form whose title matches the view form's.
                    Form question = Ui.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Text == form.Text && f.Visible), f => f != null);
                    Ui.Run(() => AllControls(question).OfType<Button>().First(b => b.Text == answer).PerformClick());
                    // Under Mono the question hides before Close returns, so the test waits for both.
                    Ui.WaitFor(() => question.Visible, visible => !visible);
                    Ui.WaitFor(() => closeReturned, returned => returned);
                    // Cancel leaves the form visible; No closes it without saving.
                    Assert.Equal(answer == "Cancel", Ui.Run(() => form.Visible));
                }
            }
        }

        [Fact]
        public void TheViewMenusEditTheView()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[2] = 5;
                FixedViewForm form = session.Open(Session.Register(2, new SignedDecimalStringViewEncoder()), Session.Register(3, new SignedDecimalStringViewEncoder()));
                ViewControl control = Session.ControlOf(form, 0);
                View view = Ui.Run(() => control.View);
                // Clears the flag so that the true value asserted below can come only from the
                // menu edits.
                Ui.Run(() => form.Changed = false);

                // Typing into the Label menu's text box renames the view.
                Ui.Run(() => ((ToolStripTextBox)((ToolStripMenuItem)MenuItem(control, "Label")).DropDownItems[0]).Text = "Volts");
                Answer<DescriptionEditor>(() => MenuItem(control, "Edit Description...").PerformClick(), dialog =>
                {
                    // The description dialog's title already uses "Volts", so the rename took
                    // effect before this menu item ran.
                    Assert.Equal("Description of Volts", dialog.Text);
                    dialog.Description = @"{\rtf1\ansi The supply.\par}";
                });
                Answer<KeyValueEditor>(() => MenuItem(control, "Edit Extra Fields...").PerformClick(),
                    dialog => dialog.Fields = new Dictionary<string, string>() { { "unit", "V" } });
                Answer<TextFormatEditor>(() => MenuItem(control, "Format Options").PerformClick(),
                    dialog => ((SignedDecimalStringViewEncoder)dialog.Encoder).Units = " V");

                Assert.Equal(new object[] { "Volts", "V", " V", true }, Ui.Run(() => new object[] { view.Label, view.AdditionalData["unit"], ((SignedDecimalStringViewEncoder)view.Encoder).Units, form.Changed }));
                Assert.Contains("The supply.", view.Description);
                // The units set in Format Options are appended to the value read from register 2:
                // "5 V".
                Ui.WaitFor(() => Session.TextOf(control), t => t == "5 V");

                // Remove drops the view from the group, leaving one of the two.
                Ui.Run(() => MenuItem(control, "Remove").PerformClick());
                Assert.Equal(1, Ui.Run(() => form.ViewGroups[0].Views.Count));
            }
        }

        [Fact]
        public void ViewsDragToTheSnapGridUnlessTheFormIsLocked()
        {
            using (Session session = new Session())
            {
                FixedViewForm form = session.Open(Session.Register(2, new SignedDecimalStringViewEncoder()));
                ViewControl control = Session.ControlOf(form, 0);
                Label label = Ui.Run(() => control.Controls.OfType<Label>().First());
                Ui.Run(() =>
                {
                    // Pressing, moving and releasing on the label drags the whole view control.
                    Mouse(label, "OnMouseDown", 5, 5);
                    Mouse(label, "OnMouseMove", 37, 20);
                    Mouse(label, "OnMouseUp", 37, 20);
                });
                // 37 - 5 rounds up to 40 on the 10 pixel grid, 20 - 5 to 28 on the 14 pixel one.
                Assert.Equal(new Point(40, 28), Ui.Run(() => control.View.GetScaledLocation(1, 1)));

                LockedViewForm locked = Ui.Run(() =>
                {
                    LockedViewForm lockedForm = new LockedViewForm();
                    ViewGroup group = new ViewGroup("Group 1");
                    group.Views.Add(Session.Register(2, new SignedDecimalStringViewEncoder()));
                    lockedForm.ViewGroups.Add(group);
                    // The form is locked before it is added to the main window.
                    lockedForm.Lock();
                    session.Main.AddWindow(lockedForm);
                    return lockedForm;
                });
                ViewControl fixedControl = Session.ControlOf(locked, 0);
                Ui.Run(() =>
                {
                    Label fixedLabel = fixedControl.Controls.OfType<Label>().First();
                    Mouse(fixedLabel, "OnMouseDown", 5, 5);
                    Mouse(fixedLabel, "OnMouseMove", 37, 20);
                    Mouse(fixedLabel, "OnMouseUp", 37, 20);
                });
                // On the locked form the same drag leaves the control at (0, 0), and the form
                // offers no context menu and no visible toolbar.
                Assert.Equal(new object[] { new Point(0, 0), null, false }, Ui.Run(() => new object[] { fixedControl.Location, fixedControl.ContextMenuStrip, locked.Controls.OfType<ToolStrip>().First().Visible }));
            }
        }
    }
}
