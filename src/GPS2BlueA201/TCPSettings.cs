/*
 * A modal dialog whose OK and Cancel buttons set DialogResult, so the caller learns the choice
 * from ShowDialog and then reads the public radio buttons, the port box and GetIp; the address box
 * is private and reached only through SetIp and GetIp.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace GPS2BlueA201
{
	/// <summary>
	/// Remote TCP/IP settings: the server's address, detected or typed, and its port.
	/// </summary>
	public class TCPSettings : System.Windows.Forms.Form
	{
		public System.Windows.Forms.RadioButton radioAutomatic;
		public System.Windows.Forms.RadioButton radioManual;
		public System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.TextBox textBoxIP;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public TCPSettings()
		{
			InitializeComponent();
		}

		public void SetIp(String ip)
		{
			textBoxIP.Text = ip;
		}

		public String GetIp()
		{
			return textBoxIP.Text;
		}

		/// <summary>
		/// The address of the PC the device is docked to: ActiveSync names it "ppp_peer".
		/// </summary>
		public static IPAddress DetectServerIP()
		{
			// Resolves the name and returns the first IPv4 address; if only other address families
			// come back, it throws HostNotFound, just as a failed lookup would.
			foreach (IPAddress address in Dns.GetHostEntry("ppp_peer").AddressList)
			{
				if (address.AddressFamily == AddressFamily.InterNetwork) return address;
			}
			throw new SocketException((int)SocketError.HostNotFound);
		}

		private void InitializeComponent()
		{
			this.radioAutomatic = new System.Windows.Forms.RadioButton();
			this.radioManual = new System.Windows.Forms.RadioButton();
			this.textBoxIP = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.radioAutomatic.Location = new System.Drawing.Point(10, 10);
			this.radioAutomatic.Name = "radioAutomatic";
			this.radioAutomatic.Size = new System.Drawing.Size(200, 20);
			this.radioAutomatic.Text = "Detect the docked PC";
			this.radioManual.Location = new System.Drawing.Point(10, 35);
			this.radioManual.Name = "radioManual";
			this.radioManual.Size = new System.Drawing.Size(80, 20);
			this.radioManual.Text = "Manual";
			this.textBoxIP.Location = new System.Drawing.Point(95, 35);
			this.textBoxIP.Name = "textBoxIP";
			this.textBoxIP.Size = new System.Drawing.Size(130, 21);
			this.labelPort.Location = new System.Drawing.Point(10, 65);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(80, 20);
			this.labelPort.Text = "Port:";
			this.textBoxPort.Location = new System.Drawing.Point(95, 62);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(60, 21);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(10, 95);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(70, 20);
			this.buttonOK.Text = "OK";
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(90, 95);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(70, 20);
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.BackColor = System.Drawing.Color.LightBlue;
			this.ClientSize = new System.Drawing.Size(240, 130);
			this.Controls.Add(this.radioAutomatic);
			this.Controls.Add(this.radioManual);
			this.Controls.Add(this.textBoxIP);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Name = "TCPSettings";
			this.Text = "Remote TCP/IP settings";
			this.ResumeLayout(false);
		}
	}
}
