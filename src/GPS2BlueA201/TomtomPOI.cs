/*
 * Appends a point of interest, built from a typed longitude, latitude and name, as one binary
 * record to an .ov2 file in the folder of a chosen TomTom .pna map file. The coordinate panel
 * stays disabled until the path box names an existing file. Each coordinate box is range-checked
 * on Validating, so focus can't leave it while it holds a bad value. On Create POI the name is
 * encoded and the GPS2Blue.bmp icon is copied beside the map file if it is missing. The record is
 * then added to GPS2Blue.ov2 in that folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.WindowsCE.Forms;
using System.ComponentModel;
namespace GPS2BlueA201
{
    /// <summary>
    /// User can add a POI into the POI file on the TomTom storage card. Code is quite
   /// dirty but it works. ;) Enjoy ...
    /// </summary>
    public class TomtomPOI : System.Windows.Forms.Form
    {
        #region Designer code

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox textPOIpathname;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelCoord;
        private System.Windows.Forms.Button buttonCreateName;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.ComboBox comboNS;
        private System.Windows.Forms.TextBox textLatMin;
        private System.Windows.Forms.TextBox textLatDeg;
        private System.Windows.Forms.ComboBox comboEO;
        private System.Windows.Forms.TextBox textLongMin;
        private System.Windows.Forms.TextBox textLongDeg;
        private System.Windows.Forms.TextBox textPOIName;
        private System.Windows.Forms.Button buttonCreatePOI;
        private System.Windows.Forms.MainMenu mainMenu1;
        private Button buttonBrowse;

        //
        // the windows form designer constructor.
        //
        public TomtomPOI()
        {
            InitializeComponent();
        }
        private void TomtomPOI_Load(object sender, System.EventArgs e)
        {
            // Index 0 is E and N. buttonCreatePOI_Click negates a coordinate only for index 1, so
            // these defaults give a positive east and north position.
            comboEO.SelectedIndex = 0;
            comboNS.SelectedIndex = 0;
        }
        private void TomtomPOI_Closing(object sender,System.ComponentModel.CancelEventArgs e) {
			 inputPanel1.Enabled=false;	
				
		}
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // Set filter options and filter index.
            openFileDialog1.InitialDirectory = "All Folders";
            openFileDialog1.Filter = "Tomtom .pna map file|*.pna";

            // Call the ShowDialog method to show the dialog box.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            { 
                // Setting the text fires textPOIpathname_TextChanged, which enables the coordinate
                // panel if the chosen file exists.
                textPOIpathname.Text = openFileDialog1.FileName;
            }
        }
        private void textPOIpathname_TextChanged(object sender, System.EventArgs e)
        {
            // Runs on every keystroke as well as after Browse, so the panel is disabled again as
            // soon as the path stops naming an existing file.
            if(File.Exists(textPOIpathname.Text))
                panelCoord.Enabled=true;
            else
                panelCoord.Enabled=false;
        }

        private void buttonCreateName_Click(object sender, System.EventArgs e)
        {
            // With the default values this gives "5°0E 50°0N": degrees, a degree sign, minutes and
            // the hemisphere letter, longitude first.
            textPOIName.Text = textLongDeg.Text + "°" + textLongMin.Text + comboEO.Text + " " + textLatDeg.Text + "°" +textLatMin.Text + comboNS.Text;
        }

        private static bool CheckIfTextBoxValid(TextBox textBox,double max)
        {
            try
            {
                double val = Convert.ToDouble(textBox.Text);
                if ((val < 0) || (val > max))
                    return (false);
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }

        private void textLongDeg_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CheckIfTextBoxValid(textLongDeg,180))
            {
                // Cancelling keeps focus in the box until a longitude from 0 to 180 degrees is
                // entered. The minutes boxes allow 0 to 60, latitude degrees 0 to 90.
                e.Cancel = true;
            }
        }

        private void textLongMin_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CheckIfTextBoxValid(textLongMin, 60))
            {
                e.Cancel = true;
            }
        }

        private void textLatDeg_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CheckIfTextBoxValid(textLatDeg, 90))
            {
                e.Cancel = true;
            }
        }
        
        private void textLatMin_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CheckIfTextBoxValid(textLatMin, 60))
            {
                e.Cancel = true;
            }
        }

        private void buttonCreatePOI_Click(object sender, System.EventArgs e)
        {
            // The name is stored in the system's default code page. An empty name encodes to zero
            // bytes and stops here before any file is touched.
            byte[] encodedBytes = Encoding.Default.GetBytes(textPOIName.Text);
            if (encodedBytes.GetLength(0) <= 0)
            {
                MessageBox.Show("Please enter a name.");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            // copy .bmp from 'Program files\GPS2Blue' to tomtom card
            string pathname = Path.GetDirectoryName(textPOIpathname.Text)+"\\GPS2Blue.bmp";
            try
            {
                if (!File.Exists(pathname))
                {
                    // The icon is taken from the folder the running assembly was loaded from. The
                    // existence check above means it is copied only once, so File.Copy does not
                    // fail on a second POI.
                    string modulePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                    modulePath = Path.GetDirectoryName(modulePath) + "\\";
                    File.Copy(modulePath + "GPS2Blue.bmp", pathname); 
                }
                // change .bmp to .ov2
                pathname=pathname.Replace(".bmp",".ov2");
                // The record is put together in memory and appended in one write, so a coordinate
                // that is not a number leaves the file as it was.
                MemoryStream record = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(record);
                writer.Write((byte)2);
                // Record layout is one type byte (2), a 32-bit length, a 32-bit longitude, a
                // 32-bit latitude, the name bytes and a zero terminator. The fixed part is 1+4+4+4
                // = 13 bytes, so a 10-byte name gives a length of 24. BinaryWriter writes the
                // integers little-endian.
                writer.Write(13 + encodedBytes.GetLength(0) + 1);
                Int32 coordinate;
                // Coordinates are stored in hundred-thousandths of a degree. For example, 5° 30'
                // gives 5*100000 + (30/60)*100000 = 550000, which becomes -550000 when W is
                // selected.
                coordinate = Convert.ToInt32(Convert.ToDouble(textLongDeg.Text) * 100000.0);
                coordinate = coordinate + Convert.ToInt32((Convert.ToDouble(textLongMin.Text) / 60.0) * 100000.0);
                if (comboEO.SelectedIndex == 1)
                {
                    coordinate = -1 * coordinate;
                }
                writer.Write(coordinate);
                coordinate = Convert.ToInt32(Convert.ToDouble(textLatDeg.Text) * 100000.0);
                coordinate = coordinate + Convert.ToInt32((Convert.ToDouble(textLatMin.Text) / 60.0) * 100000.0);
                if (comboNS.SelectedIndex == 1)
                {
                    coordinate = -1 * coordinate;
                }
                writer.Write(coordinate);
                writer.Write(encodedBytes);
                writer.Write((byte)0);
                // FileMode.Append creates the .ov2 file if it is missing and otherwise adds the
                // record at its end, so earlier POIs are kept.
                using (FileStream fileStream = new FileStream(pathname, FileMode.Append, FileAccess.Write, FileShare.Read))
                    record.WriteTo(fileStream);
                writer.Close();
                MessageBox.Show("POI added.");

            }
            catch (Exception ex)
            {
                // The error is shown as it is: a locked file, a coordinate that is not a number, a
                // card that can't be written. The cursor is reset after either path.
                MessageBox.Show(ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
            }
            Cursor.Current = Cursors.Default;
            return;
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
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textPOIpathname = new System.Windows.Forms.TextBox();
            this.panelCoord = new System.Windows.Forms.Panel();
            this.buttonCreatePOI = new System.Windows.Forms.Button();
            this.textPOIName = new System.Windows.Forms.TextBox();
            this.comboNS = new System.Windows.Forms.ComboBox();
            this.textLatMin = new System.Windows.Forms.TextBox();
            this.textLatDeg = new System.Windows.Forms.TextBox();
            this.comboEO = new System.Windows.Forms.ComboBox();
            this.textLongMin = new System.Windows.Forms.TextBox();
            this.textLongDeg = new System.Windows.Forms.TextBox();
            this.buttonCreateName = new System.Windows.Forms.Button();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.panel1.SuspendLayout();
            this.panelCoord.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 20);
            this.label1.Text = "Path of \'.pna\' map file";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 20);
            this.label3.Text = "Longitude:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(10, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 18);
            this.label4.Text = "Latitude:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(10, 51);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(66, 20);
            this.label5.Text = "Name:";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.Controls.Add(this.buttonBrowse);
            this.panel1.Controls.Add(this.textPOIpathname);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(3, 118);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 65);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Location = new System.Drawing.Point(149, 8);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(76, 20);
            this.buttonBrowse.TabIndex = 0;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textPOIpathname
            // 
            this.textPOIpathname.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPOIpathname.Location = new System.Drawing.Point(10, 34);
            this.textPOIpathname.Name = "textPOIpathname";
            this.textPOIpathname.Size = new System.Drawing.Size(215, 21);
            this.textPOIpathname.TabIndex = 1;
            this.textPOIpathname.TextChanged += new System.EventHandler(this.textPOIpathname_TextChanged);
            // 
            // panelCoord
            // 
            this.panelCoord.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCoord.BackColor = System.Drawing.Color.LightBlue;
            this.panelCoord.Controls.Add(this.buttonCreatePOI);
            this.panelCoord.Controls.Add(this.textPOIName);
            this.panelCoord.Controls.Add(this.comboNS);
            this.panelCoord.Controls.Add(this.textLatMin);
            this.panelCoord.Controls.Add(this.textLatDeg);
            this.panelCoord.Controls.Add(this.comboEO);
            this.panelCoord.Controls.Add(this.textLongMin);
            this.panelCoord.Controls.Add(this.textLongDeg);
            this.panelCoord.Controls.Add(this.buttonCreateName);
            this.panelCoord.Controls.Add(this.label5);
            this.panelCoord.Controls.Add(this.label4);
            this.panelCoord.Controls.Add(this.label3);
            this.panelCoord.Enabled = false;
            this.panelCoord.Location = new System.Drawing.Point(3, 3);
            this.panelCoord.Name = "panelCoord";
            this.panelCoord.Size = new System.Drawing.Size(234, 109);
            // 
            // buttonCreatePOI
            // 
            this.buttonCreatePOI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCreatePOI.Location = new System.Drawing.Point(137, 78);
            this.buttonCreatePOI.Name = "buttonCreatePOI";
            this.buttonCreatePOI.Size = new System.Drawing.Size(88, 20);
            this.buttonCreatePOI.TabIndex = 8;
            this.buttonCreatePOI.Text = "Create POI";
            this.buttonCreatePOI.Click += new System.EventHandler(this.buttonCreatePOI_Click);
            // 
            // textPOIName
            // 
            this.textPOIName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textPOIName.Location = new System.Drawing.Point(53, 51);
            this.textPOIName.Name = "textPOIName";
            this.textPOIName.Size = new System.Drawing.Size(172, 21);
            this.textPOIName.TabIndex = 6;
            // 
            // comboNS
            // 
            this.comboNS.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboNS.Items.Add("N");
            this.comboNS.Items.Add("S");
            this.comboNS.Location = new System.Drawing.Point(191, 30);
            this.comboNS.Name = "comboNS";
            this.comboNS.Size = new System.Drawing.Size(34, 22);
            this.comboNS.TabIndex = 5;
            // 
            // textLatMin
            // 
            this.textLatMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textLatMin.Location = new System.Drawing.Point(118, 30);
            this.textLatMin.Name = "textLatMin";
            this.textLatMin.Size = new System.Drawing.Size(67, 21);
            this.textLatMin.TabIndex = 4;
            this.textLatMin.Text = "0";
            this.textLatMin.Validating += new System.ComponentModel.CancelEventHandler(this.textLatMin_Validating);
            // 
            // textLatDeg
            // 
            this.textLatDeg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textLatDeg.Location = new System.Drawing.Point(75, 30);
            this.textLatDeg.Name = "textLatDeg";
            this.textLatDeg.Size = new System.Drawing.Size(37, 21);
            this.textLatDeg.TabIndex = 3;
            this.textLatDeg.Text = "50";
            this.textLatDeg.Validating += new System.ComponentModel.CancelEventHandler(this.textLatDeg_Validating);
            // 
            // comboEO
            // 
            this.comboEO.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboEO.Items.Add("E");
            this.comboEO.Items.Add("W");
            this.comboEO.Location = new System.Drawing.Point(191, 9);
            this.comboEO.Name = "comboEO";
            this.comboEO.Size = new System.Drawing.Size(34, 22);
            this.comboEO.TabIndex = 2;
            // 
            // textLongMin
            // 
            this.textLongMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textLongMin.Location = new System.Drawing.Point(118, 9);
            this.textLongMin.Name = "textLongMin";
            this.textLongMin.Size = new System.Drawing.Size(67, 21);
            this.textLongMin.TabIndex = 1;
            this.textLongMin.Text = "0";
            this.textLongMin.Validating += new System.ComponentModel.CancelEventHandler(this.textLongMin_Validating);
            // 
            // textLongDeg
            // 
            this.textLongDeg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textLongDeg.Location = new System.Drawing.Point(75, 9);
            this.textLongDeg.Name = "textLongDeg";
            this.textLongDeg.Size = new System.Drawing.Size(37, 21);
            this.textLongDeg.TabIndex = 0;
            this.textLongDeg.Text = "5";
            this.textLongDeg.Validating += new System.ComponentModel.CancelEventHandler(this.textLongDeg_Validating);
            // 
            // buttonCreateName
            // 
            this.buttonCreateName.Location = new System.Drawing.Point(10, 78);
            this.buttonCreateName.Name = "buttonCreateName";
            this.buttonCreateName.Size = new System.Drawing.Size(88, 20);
            this.buttonCreateName.TabIndex = 7;
            this.buttonCreateName.Text = "Gen. name";
            this.buttonCreateName.Click += new System.EventHandler(this.buttonCreateName_Click);
            // 
            // inputPanel1
            // 
            this.inputPanel1.Enabled = true;
            // 
            // TomtomPOI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.LightBlue;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panelCoord);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "TomtomPOI";
            this.Text = "Tomtom POI from coordinates";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.TomtomPOI_Closing);
            this.Load += new System.EventHandler(this.TomtomPOI_Load);
            this.panel1.ResumeLayout(false);
            this.panelCoord.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#endregion
	}
}
