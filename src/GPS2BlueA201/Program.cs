using System;
using System.Windows.Forms;

namespace GPS2BlueA201
{
	public class Program
	{
		/// <summary>
		/// Set by the argument "autorun": MainForm then starts forwarding as soon as it is loaded.
		/// </summary>
		public static Boolean bAutoRun = false;

		[STAThread]
		static void Main(string[] args)
		{
			foreach (string arg in args)
			{
				if (String.Compare(arg, "autorun", true) == 0) bAutoRun = true;
			}
			Application.Run(new MainForm());
		}
	}
}
