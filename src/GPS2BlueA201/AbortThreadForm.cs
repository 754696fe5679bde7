/*
 * Builds a fixed-size wait dialog with a label and an Abort button; the button only closes the
 * form, so pressing it and closing the window have the same effect.
 */
using System;
using System.Windows.Forms;

namespace GPS2BlueA201
{
	/// <summary>
	/// The wait dialog shown while the clock is being set. Closing it aborts the search.
	/// </summary>
	public class AbortThreadForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelWait;
		private System.Windows.Forms.Button buttonAbort;

		public AbortThreadForm()
		{
			InitializeComponent();
		}

		private void buttonAbort_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void InitializeComponent()
		{
			this.labelWait = new System.Windows.Forms.Label();
			this.buttonAbort = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelWait.Location = new System.Drawing.Point(10, 10);
			this.labelWait.Name = "labelWait";
			this.labelWait.Size = new System.Drawing.Size(220, 40);
			this.labelWait.Text = "Waiting for the GPS time...";
			this.buttonAbort.Location = new System.Drawing.Point(10, 55);
			this.buttonAbort.Name = "buttonAbort";
			this.buttonAbort.Size = new System.Drawing.Size(70, 20);
			this.buttonAbort.Text = "Abort";
			this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
			this.BackColor = System.Drawing.Color.LightBlue;
			this.ClientSize = new System.Drawing.Size(240, 90);
			this.Controls.Add(this.labelWait);
			this.Controls.Add(this.buttonAbort);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Name = "AbortThreadForm";
			this.Text = "Adjust PDA clock";
			this.ResumeLayout(false);
		}
	}
}
