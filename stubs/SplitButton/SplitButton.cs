// Stand-in for the split button control library the program was built against (no registry serves
// it): a Button that reports its own mouse presses and can drop the click that ends a drag.
using System.Windows.Forms;

namespace wyDay.Controls
{
	public class SplitButton : Button
	{
		/// <summary>
		/// When set, the next click is dropped and the flag cleared.
		/// </summary>
		public bool SuppressClick { get; set; }

		public event MouseEventHandler SplitButtonMouseDown;
		public event MouseEventHandler SplitButtonMouseUp;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (SplitButtonMouseDown != null)
				SplitButtonMouseDown(this, e);
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Raised after the button's own handling, which clicks it: a handler that releases the
		/// mouse capture first would make the button drop the click.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (SplitButtonMouseUp != null)
				SplitButtonMouseUp(this, e);
		}

		protected override void OnClick(System.EventArgs e)
		{
			if (SuppressClick)
			{
				SuppressClick = false;
				return;
			}
			base.OnClick(e);
		}
	}
}
