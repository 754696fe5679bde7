// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Windows Mobile soft input panel
// (on-screen keyboard). This machine has a real keyboard: the panel only keeps its state.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool enabled;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
