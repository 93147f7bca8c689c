using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
	/// <summary>
	/// An enclosed tab containing <see cref="View"/>s
	/// </summary>
	public class ViewTabPage : TabPage
	{
		/// <summary>
		/// Triggered when the user changes the value of a register
		/// </summary>
		public event ViewControl.RegisterChangedEventHandler RegisterChanged;

		/// <summary>
		/// Triggered after a register is deleted
		/// </summary>
		public event EventHandler RegisterRemoved;

		/// <summary>
		/// Changes to the view definitions on the page
		/// </summary>
		public event EventHandler DefinitionChanged;

		/// <summary>
		/// The list of views to display
		/// </summary>
		public IList<View> Views
		{
			get
			{
				return views;
			}
		}

		/// <summary>
		/// views and viewControls are kept index-aligned by UpdateViews, so viewControls[i] shows
		/// views[i].
		/// </summary>
		private BindingList<View> views = new BindingList<View>(new List<View>(50));
        private List<ViewControl> viewControls = new List<ViewControl>(50);

		/// <summary>
		/// Keeps track of the most recently added View instance
		/// </summary>
		private View lastViewAdded = null;

        private System.ComponentModel.IContainer components = null;

		public ViewTabPage()
		{
			InitializeComponent();

			// Convert changes to the view collection to add or remove ViewControls from the form.
            views.ListChanged += (s, e) => UpdateViews(e);
		}
		
		/// <summary>
		/// Packs all the components into a single unit
		/// </summary>
		public void Pack()
		{
			// Determine size of tab to fit content
			int width = DpiExtension.ScaleX(this, 250);
			// Starts from a minimum of 250 by 100, scaled for DPI, grows to the furthest right and
			// bottom edge of any control, and adds 5 scaled pixels of width.
			int height = DpiExtension.ScaleY(this, 100);

			foreach (ViewControl c in viewControls)
			{
				if (c.Right > width)
					width = c.Right;
				if (c.Bottom > height)
					height = c.Bottom;
			}


			width = width + DpiExtension.ScaleX(this, 5);

			// Extend Size
			this.Size = new Size(width, height);

		}

		/// <summary>
		/// Places a new control at the bottom of the form, and adds it to the views list
		/// </summary>
		/// <returns>The view added</returns>
		public View AddNew(GenericViewEncoder givenEncoder = null, bool expression = false)
		{
			Point location = new Point(0, 0);

			// Locate the bottom of the form
			foreach (ViewControl v in viewControls)
			{
				// The new control goes 2 scaled pixels under the lowest control, at that control's
				// X. With no controls it goes at 0,0, and on equal Y the later control wins.
				if (v.Location.Y >= location.Y)
				{
					location = new Point(v.Location.X, v.Location.Y + v.Height + DpiExtension.ScaleY(this, 2));
				}
			}

			ushort lastOffset = 0;
			ushort lastLength = 1;
			byte lastFC = RegisterType.HoldingRegister;
			GenericViewEncoder encoder = null;
			
			// Locate the most recent view to add
			if (lastViewAdded != null)
			{
				if (lastViewAdded is RegisterView)
				{
					RegisterView rv = (RegisterView)lastViewAdded;
					// The default address follows the last register view: 2 registers at address
					// 10 suggest address 12, length 2, same function code. The ushort cast wraps a
					// sum above 65535.
					lastOffset = (ushort)(rv.Register.Address + rv.Register.Length);
					lastLength = rv.Register.Length;
					lastFC = rv.Register.FunctionCode;
				}

				// If the last view was an expression, its encoder is still passed on, but the
				// address defaults stay at 0, 1 and 3.
				encoder = (GenericViewEncoder)lastViewAdded.Encoder.Clone();

				// The clone is shallow, so the new view gets its own copy of the texts.
				EnumerationStringViewEncoder list = encoder as EnumerationStringViewEncoder;
				if (list != null)
					list.TextCodes = new List<string>(list.TextCodes);
				EnumerationViewEncoder keyed = encoder as EnumerationViewEncoder;
				if (keyed != null)
					keyed.TextCodes = new Dictionary<int, string>(keyed.TextCodes);
			}

			// Choose from last view added for defaults
			if (givenEncoder != null)
				encoder = givenEncoder;

			RegisterBlockDefinition definition = new RegisterBlockDefinition(lastOffset, lastLength, lastFC);



			// If no view exists, fallback to 1 unsigned reading form
			if (encoder == null)
				encoder = new SignedDecimalStringViewEncoder();

			View view;

			// Add expression
			if (expression)
			{
				// Prompt form
				AddExpressionViewBox expressionBox = new AddExpressionViewBox(new ExpressionView("", location, encoder, "Unlabeled Expression"));
				expressionBox.StartPosition = FormStartPosition.CenterParent;
				DialogResult result = expressionBox.ShowDialog();

				// Cancel returns null, adds nothing and leaves lastViewAdded unchanged.
				if (result == DialogResult.Cancel)
					return null;

				view = expressionBox.View;
			}
			else if(encoder is ButtonViewEncoder)
			{
				// Buttons must be assigned to last register only, so the form is different...
				AddButtonRegisterViewBox box = new AddButtonRegisterViewBox(new RegisterView(definition, location,encoder, "Unlabeled Register"));
				box.StartPosition = FormStartPosition.CenterParent;
				DialogResult result = box.ShowDialog();

				if (result == DialogResult.Cancel)
					return null;

				view = box.View;
			}
			else if(encoder is BooleanViewEncoder)
			{
				// Booleans must be assigned to last output only, so the form is different...
				AddCheckBoxRegisterViewBox box = new AddCheckBoxRegisterViewBox(new RegisterView(definition, location, encoder, "Unlabeled Register"));
				box.StartPosition = FormStartPosition.CenterParent;
				DialogResult result = box.ShowDialog();

				if (result == DialogResult.Cancel)
					return null;

				view = box.View;
			}
			else
			{
				// register
				AddRegisterViewBox form = new AddRegisterViewBox(new RegisterView(definition, location, encoder, "Unlabeled Register"));
				form.StartPosition = FormStartPosition.CenterParent;
				DialogResult result = form.ShowDialog();

				if (result == DialogResult.Cancel)
					return null;

				view = form.View;
			}

			// Add to form
			views.Add(view);
			// Only views made here set the defaults; views added through Add do not.
			lastViewAdded = view;

			// Pack
			Pack();

			return view;
		}

		/// <summary>
		/// Adds a new view to the list of views on the view.
		/// </summary>
		/// <param name="view">The view to add.</param>
		public void Add(View view)
		{
			views.Add(view);
		}

		/// <summary>
		/// Update all the ViewControls with new calculated data
		/// </summary>
		/// <param name="data">The data block array to use</param>
		public void UpdateData(DataBlockCollection data)
		{
			// Update all controls
			foreach (ViewControl c in viewControls)
			{
				c.UpdateData(data);
			}
		}

		public void UpdateData(RegisterWrite write)
		{
			foreach (ViewControl c in viewControls)
			{
				c.UpdateData(write);
			}
		}
		
		/// <summary>
		/// Updates the views on all the ViewControls
		/// </summary>
		public void UpdateViews()
		{
			foreach (ViewControl c in viewControls)
				c.UpdateView();


		}

		/// <summary>
		/// Paints the tab page
		/// </summary>
		/// <param name="e">The paint event arg from the form</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			
		}

		/// <summary>
		/// Triggered when the views list has been changed. Update ViewControls with proper types and text
		/// </summary>
		/// <param name="e">The arg information describing the change to the list</param>
		private void UpdateViews(ListChangedEventArgs e)
		{
			// Raised for every list change, before the controls are updated.
			if (DefinitionChanged != null)
				DefinitionChanged(this, new EventArgs());

			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
					// Replace view, create proper control
					View view = views[e.NewIndex];


					ViewControl control;
					// The encoder type is matched exactly, so a subclass of these encoders gets a
					// text box.
					Type type = view.Encoder.GetType();

					// Determine correct type of control needed for this type
					if (type == typeof(BooleanViewEncoder))
						control = new CheckBoxViewControl();
					else if (type == typeof(ButtonViewEncoder))
						control = new ButtonViewControl();
					else if(type == typeof(EnumerationViewEncoder))
						control = new ComboBoxViewControl();
					else
						control = new TextBoxViewControl();


					// Register with ViewControl to update record of written register.
					control.RegisterChanged += (sender,write) => { if (RegisterChanged != null) RegisterChanged(this, write); };

					// Register the DefinitionChanged event
					control.DefinitionChanged += delegate(Object sender, EventArgs args)
					{
						if (DefinitionChanged != null)
							DefinitionChanged(this, new EventArgs());
					};

					// Register as Register Deleted
					control.RemoveClicked += delegate(Object sender, EventArgs args)
					{
						// Remove control from form
						views.Remove(control.View);

						// Notify of delete
						if (RegisterRemoved != null)
							RegisterRemoved(this, new EventArgs());

						if (DefinitionChanged != null)
							DefinitionChanged(this, new EventArgs());
					};

					// Add control to list of drawn objects.
					control.View = view;
					// Appending matches views only when the item was added at the end, as Add and
					// AddNew do.
					viewControls.Add(control);
					Controls.Add(control);

					// Enable wheel & movement
                    foreach (Control c in control.DragPoints)
                        ControlMover.Init(c, control, (int)Math.Ceiling(10f * DpiExtension.ScaleX(this)), (int)Math.Ceiling(14f * DpiExtension.ScaleY(this)));

					break;
				case ListChangedType.ItemChanged:
					// The existing control is kept and only its View swapped, so the control type
					// is not chosen again if the encoder changed.
					viewControls[e.NewIndex].View = views[e.NewIndex];
					break;
				case ListChangedType.ItemDeleted:
					ViewControl vc = viewControls[e.NewIndex];
					viewControls.RemoveAt(e.NewIndex);
					Controls.Remove(vc);
					vc.Dispose();
					break;
				case ListChangedType.ItemMoved:
					ViewControl vmc = viewControls[e.OldIndex];
					viewControls.RemoveAt(e.OldIndex);
					// Only the list order changes; the control keeps its place on screen.
					viewControls.Insert(e.NewIndex, vmc);

					break;
				case ListChangedType.Reset:
					// Reset rebuilds every control through the ItemAdded path, which reattaches
					// handlers and raises DefinitionChanged once per view.
					foreach (ViewControl vrc in viewControls)
					{
						Controls.Remove(vrc);
						vrc.Dispose();
					}
				
					viewControls.Clear();

					// Add all views back in
					for (int i = 0; i < views.Count; i++)
						UpdateViews(new ListChangedEventArgs(ListChangedType.ItemAdded, i));

					break;
			}
		}
     
        /// <summary>
        /// Method to dispose of child controls when disposing of form
        /// </summary>
        /// <param name="disposing">Is the form disposing?</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ViewTabPage
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Name = "ViewForm";
			this.Size = new System.Drawing.Size(624, 442);
			this.Text = "RegisterForm";
			this.ResumeLayout(false);
		}
	}
}
