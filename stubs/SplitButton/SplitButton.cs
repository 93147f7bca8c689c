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

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (SplitButtonMouseUp != null)
				SplitButtonMouseUp(this, e);
			base.OnMouseUp(e);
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
