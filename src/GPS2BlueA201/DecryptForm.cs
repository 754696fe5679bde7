/*
 * Shows a form that turns the text in an upper box into its ROT13 form in a lower, read-only box
 * when the Translate menu item is chosen. A Paste item on the upper box's context menu fills that
 * box from the clipboard. ROT13 is its own inverse, so the same step both encodes and decodes a
 * hint.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace GPS2BlueA201
{
	/// <summary>
	/// DecryptForm is the form where we can translate a hint which will always be the 
	/// same in ROT13 that is rotating characters by 13 positions. The code is not 
	/// very readable but it works. ;) Enjoy ...
	/// </summary>
	public class DecryptForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.TextBox textOrig;
		private System.Windows.Forms.TextBox textFinal;
		private System.Windows.Forms.MenuItem menuTranslate;
		private System.Windows.Forms.ContextMenu contextMenuPaste;
		private System.Windows.Forms.MenuItem menuPaste;
		//
		// the windows form designer constructor.
		//
		public DecryptForm()
		{
			InitializeComponent();
		}
		
		private void DecryptForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Turns off the on-screen input panel that InitializeComponent enabled, so it does not
			// stay up after this form closes.
			inputPanel1.Enabled=false;
		}
		private void menuTranslate_Click(object sender, System.EventArgs e)
		{	
			string translated="",hint;
			char c;
			hint=textOrig.Text;
			// Letters a–m move forward 13 and n–z move back 13, in either case, so 'a' becomes 'n'
			// and 'n' becomes 'a'. Digits, punctuation and letters outside A–Z are copied
			// unchanged, and an empty box gives an empty result.
			for(int i=0;i<hint.Length;i++)
			{
				c=hint[i];
				if((c>='a' && c<='m')||(c>='A' && c<='M'))
					translated+=System.Convert.ToChar(c+13);
				else if((c>='n' && c<='z')||(c>='N' && c<='Z'))
					translated+=System.Convert.ToChar(c-13);
				else
					translated+=c;
			}
			textFinal.Text=translated;
		}

		private void menuPaste_Click(object sender, System.EventArgs e)
		{
        	System.Windows.Forms.IDataObject data = Clipboard.GetDataObject();
 
        	// Only text content is taken; an empty clipboard or other formats leave the box as it
        	// was. The caret is then placed after the pasted text.
        	if (data != null && data.GetDataPresent(DataFormats.Text))
        	{
				textOrig.Text = ((string)data.GetData(DataFormats.Text));
				textOrig.SelectionStart=textOrig.TextLength;
				textOrig.SelectionLength=0;
			}
		}
		
		
		
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuTranslate = new System.Windows.Forms.MenuItem();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.textOrig = new System.Windows.Forms.TextBox();
			this.contextMenuPaste = new System.Windows.Forms.ContextMenu();
			this.menuPaste = new System.Windows.Forms.MenuItem();
			this.textFinal = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuTranslate);
			// 
			// menuTranslate
			// 
			this.menuTranslate.Text = "&Translate";
			this.menuTranslate.Click += new System.EventHandler(this.menuTranslate_Click);
			// 
			// inputPanel1
			// 
			this.inputPanel1.Enabled = true;
			// 
			// textOrig
			// 
			this.textOrig.AcceptsReturn = true;
			this.textOrig.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textOrig.ContextMenu = this.contextMenuPaste;
			this.textOrig.Location = new System.Drawing.Point(3, 4);
			this.textOrig.Multiline = true;
			this.textOrig.Name = "textOrig";
			this.textOrig.Size = new System.Drawing.Size(234, 84);
			this.textOrig.TabIndex = 0;
			// 
			// contextMenuPaste
			// 
			this.contextMenuPaste.MenuItems.Add(this.menuPaste);
			// 
			// menuPaste
			// 
			this.menuPaste.Text = "&Paste";
			this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
			// 
			// textFinal
			// 
			this.textFinal.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textFinal.Location = new System.Drawing.Point(3, 94);
			this.textFinal.Multiline = true;
			this.textFinal.Name = "textFinal";
			this.textFinal.ReadOnly = true;
			this.textFinal.Size = new System.Drawing.Size(234, 84);
			this.textFinal.TabIndex = 1;
			// 
			// DecryptForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.LightBlue;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.textFinal);
			this.Controls.Add(this.textOrig);
			this.Menu = this.mainMenu1;
			this.Name = "DecryptForm";
			this.Text = "Decipher hint";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DecryptForm_Closing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
