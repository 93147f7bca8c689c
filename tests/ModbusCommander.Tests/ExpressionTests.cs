/*
 * Drives expression views through an open window. An expression reads register groups such as
 * int(n), the window polls those registers, and the view shows the result and follows changes on
 * the device. Views are either added through the toolbar dialog or built directly, and they are
 * edited through their context menu. A failing expression marks only its own view.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusCommander.Tests
{
    public class ExpressionTests
    {
        private static void AddExpression(FixedViewForm form, string label, string expression)
        {
            // The sixth toolbar item opens the add dialog; its last text box takes the label.
            ToolStripItem addExpression = Ui.Run(() => form.Controls.OfType<ToolStrip>().First().Items[5]);
            ViewFormTests.Answer<AddExpressionViewBox>(() => addExpression.PerformClick(), dialog =>
            {
                dialog.Controls.OfType<TextBox>().Last().Text = label;
                dialog.Expression = expression;
            });
        }

        [Fact]
        public void ExpressionViewsShowTheirResultsAndFollowTheRegisters()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[1] = 5;
                session.Device.HoldingRegisters[3] = 7;
                FixedViewForm form = session.Open();
                // With register 1 at 5 and register 3 at 7, int(0x0) reads registers 0 and 1 as 5
                // and uint(2) reads registers 2 and 3 as 7. The sum is therefore 5 * 2 + 7 = 17,
                // and the quarter is 5 / 4 = 1.25.
                AddExpression(form, "Sum", "int(0x0) * 2 + uint(2)");
                AddExpression(form, "Quarter", "ToFloat(int(0)) / 4");
                ViewControl sum = Session.ControlOf(form, 0);
                ViewControl quarter = Session.ControlOf(form, 1);
                Ui.WaitFor(() => Session.TextOf(sum) + " " + Session.TextOf(quarter), t => t == "17 1.25");
                // The polled block covers registers 0 to 3, exactly the registers the two
                // expressions read.
                Assert.Equal("Holding Registers [0x0000 to 0x0003] ok", Ui.WaitFor(session.BlockList(), r => r.EndsWith("ok")));

                session.Device.HoldingRegisters[1] = 6;
                // Register 1 at 6 gives 6 * 2 + 7 = 19 and 6 / 4 = 1.5.
                Ui.WaitFor(() => Session.TextOf(sum) + " " + Session.TextOf(quarter), t => t == "19 1.5");

                ViewFormTests.Answer<ExpressionEditorForm>(() => sum.ContextMenuStrip.Items.OfType<ToolStripItem>().First(i => i.Text == "Expression").PerformClick(),
                    dialog => dialog.Expression = "int(0) + 1");
                Ui.WaitFor(() => Session.TextOf(sum), t => t == "7");

                // Another format shows the result as it would show it read from two registers.
                Ui.Run(() => ((ToolStripMenuItem)sum.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Format"))
                    .DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Hexadecimal").Checked = true);
                Ui.WaitFor(() => Session.TextOf(sum), t => t == "0x00000007");
            }
        }

        [Fact]
        public void AConditionalExpressionFollowsTheRegisterOfTheBranchTaken()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[11] = 11;
                session.Device.HoldingRegisters[21] = 22;
                FixedViewForm form = session.Open(new ExpressionView("if(int(0) > 0, int(0xA), int(20))", new System.Drawing.Point(0, 0), new ViewEncoders.DynamicViewEncoder(), "Branch"));
                ViewControl view = Session.ControlOf(form, 0);
                // Registers 0 and 1 start at zero, so the condition is false and the view shows
                // int(20), read from registers 20 and 21, as 22. Setting register 1 to 1 switches
                // it to int(0xA), registers 10 and 11, which hold 11.
                Ui.WaitFor(() => Session.TextOf(view), t => t == "22");

                session.Device.HoldingRegisters[1] = 1;
                Ui.WaitFor(() => Session.TextOf(view), t => t == "11");
            }
        }

        [Fact]
        public void AnExpressionThatFailsShowsItsMessageOnItsViewOnly()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[3] = 7;
                FixedViewForm form = session.Open(
                    new ExpressionView("2 +", new System.Drawing.Point(0, 0), new ViewEncoders.DynamicViewEncoder(), "Unparsed"),
                    new ExpressionView("foo(1)", new System.Drawing.Point(0, 30), new ViewEncoders.DynamicViewEncoder(), "Unknown"),
                    new ExpressionView("ToUShort(70000)", new System.Drawing.Point(0, 60), new ViewEncoders.DynamicViewEncoder(), "Overflow"),
                    new ExpressionView("uint(2)", new System.Drawing.Point(0, 90), new ViewEncoders.DynamicViewEncoder(), "Good"));
                // Waiting for the good view to show 7 means a poll has run before the errors are
                // collected.
                Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 3)), t => t == "7");
                string[] errors = Ui.Run(() => Enumerable.Range(0, 4).Select(i => Session.ErrorOf(Session.ControlOf(form, i))).ToArray());
                Assert.Contains("no viable alternative", errors[0]);
                Assert.Contains("Function not found", errors[1]);
                // 70000 is above 65535, so it does not fit an unsigned 16-bit value.
                Assert.Contains("UInt16", errors[2]);
                Assert.Equal("", errors[3]);
            }
        }
    }
}
