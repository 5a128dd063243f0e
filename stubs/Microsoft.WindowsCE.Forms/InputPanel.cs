// Stand-in for the Pocket PC's soft input panel (Microsoft.WindowsCE.Forms.InputPanel),
// which a desktop does not have: it only keeps the Enabled state that the dialogs set.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool enabled = false;

		public InputPanel() { }

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
