/*
 * Tests MainForm features that need no GPS data: the start-up text, saving and reloading settings,
 * a text deciphering dialog, and a point-of-interest dialog that writes a binary record and copies
 * a bitmap next to a chosen map file. Each dialog is driven from inside Fixture.OnDialog, because
 * opening a modal dialog blocks the click until it closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GPS2BlueA201;
using Xunit;

/// <summary>The jobs that need no serial port: start, settings, hint, TomTom POI.</summary>
public class FormTests : IDisposable
{
	private readonly Fixture rig = new Fixture();

	public void Dispose()
	{
		rig.Dispose();
	}

	[Fact]
	public void StartShowsVersionWelcomeAndGidThenClearEmptiesTheList()
	{
		rig.Start();
		Assert.Equal("GPS2Blue 1.6", rig.Form.Text);
		Assert.StartsWith("GPS2Blue V. 1.6 by Zendalia\n", rig.Lines);
		Assert.Contains("GID port: GPD0:", rig.Lines);
		rig.Click("btnClear");
		Assert.Equal("", rig.Lines);
	}

	[Fact]
	public void SettingsAreSavedOnExitAndAppliedAtTheNextStart()
	{
		rig.Start();
		rig.F<ComboBox>("cmbSpeed").SelectedItem = "9600";
		rig.F<ComboBox>("cmbGPS").SelectedItem = "GPD0:";
		rig.Click("checkBoxTCP");
		rig.Click("chkStopIn");
		rig.Click("menuLogKeep");
		// Exit must save the choices to the settings file; the Fixture deletes that file first, so
		// the second start reads only what this run wrote.
		rig.Click("menuExit");
		Assert.True(rig.Form.IsDisposed || !rig.Form.Visible);
		rig.Start();
		Assert.Equal("9600", rig.F<ComboBox>("cmbSpeed").SelectedItem);
		Assert.Equal("GPD0:", rig.F<ComboBox>("cmbGPS").SelectedItem);
		Assert.True(rig.F<CheckBox>("checkBoxTCP").Checked);
		Assert.False(rig.F<CheckBox>("chkRedirect").Checked);
		// chkStopIn was toggled before exit, so its reloaded state must be unchecked.
		Assert.False(rig.F<MenuItem>("chkStopIn").Checked);
		Assert.True(rig.F<MenuItem>("menuLogKeep").Checked);
	}

	[Fact]
	public void HintIsDecipheredWithRot13AndPasted()
	{
		rig.Start();
		// This is the text menuPaste must copy into the source box.
		Clipboard.SetText("Haqre gur gerr");
		string pasted = null, result = null;
		Fixture.OnDialog<DecryptForm>(dialog =>
		{
			TextBox textOrig = Fixture.Field<TextBox>(dialog, "textOrig");
			Fixture.Press(Fixture.Field<MenuItem>(dialog, "menuPaste"));
			pasted = textOrig.Text;
			// Accented letters, digits and punctuation must come through unchanged; only plain
			// letters are shifted.
			textOrig.Text = "Haqre gur gerr, 3 z. Oéyé";
			Fixture.Press(Fixture.Field<MenuItem>(dialog, "menuTranslate"));
			result = Fixture.Field<TextBox>(dialog, "textFinal").Text;
			dialog.Close();
		});
		rig.Click("menuDecrypt");
		Assert.Equal("Haqre gur gerr", pasted);
		Assert.Equal("Under the tree, 3 m. Bélé", result);
	}

	[Fact]
	public void TomtomPoiAppendsTheOv2RecordBesideTheMapAndCopiesTheBitmapButNoPartOfABadOne()
	{
		rig.Start();
		string map = Path.Combine(Fixture.Dir, "map.pna");
		File.WriteAllText(map, "");
		bool emptyNameRefused = false, latitudeRefused = false;
		string name = null;
		Fixture.OnDialog<TomtomPOI>(dialog =>
		{
			dialog.textPOIpathname.Text = map;
			// Every message box a refusal opens is closed by its own OnDialog timer, registered
			// just before the press that opens it.
			Fixture.OnDialog<Form>(message => message.Close());
			Fixture.Press(Fixture.Field<Button>(dialog, "buttonCreatePOI"));
			// An empty name must be refused before anything is written, which the missing bitmap
			// shows.
			emptyNameRefused = !File.Exists(Path.Combine(Fixture.Dir, "GPS2Blue.bmp"));
			Fixture.Field<TextBox>(dialog, "textLatDeg").Text = "91";
			// A latitude of 91 degrees must fail validation.
			latitudeRefused = !dialog.ValidateChildren();
			Fixture.Field<TextBox>(dialog, "textLongMin").Text = "30";
			Fixture.Field<TextBox>(dialog, "textLatDeg").Text = "50";
			Fixture.Field<TextBox>(dialog, "textLatMin").Text = "15";
			Fixture.Field<ComboBox>(dialog, "comboEO").SelectedIndex = 1;
			Fixture.Field<ComboBox>(dialog, "comboNS").SelectedIndex = 1;
			// Index 1 of each direction combo gives W and S, as the expected name shows.
			Fixture.Press(Fixture.Field<Button>(dialog, "buttonCreateName"));
			name = Fixture.Field<TextBox>(dialog, "textPOIName").Text;
			// An empty minutes field must be refused as well; only the next press may write the
			// record.
			Fixture.Field<TextBox>(dialog, "textLatMin").Text = "";
			Fixture.OnDialog<Form>(message => message.Close());
			Fixture.Press(Fixture.Field<Button>(dialog, "buttonCreatePOI"));
			Fixture.Field<TextBox>(dialog, "textLatMin").Text = "15";
			Fixture.OnDialog<Form>(message => message.Close());
			Fixture.Press(Fixture.Field<Button>(dialog, "buttonCreatePOI"));
			dialog.Close();
		});
		rig.Click("menuTomtomPOI");
		Assert.True(emptyNameRefused);
		Assert.True(latitudeRefused);
		Assert.Equal("5°30W 50°15S", name);
		byte[] text = Encoding.Default.GetBytes(name);
		// The record is a type byte 2, a four-byte length of 14 plus the name length (thirteen
		// header bytes and a closing zero), then longitude and latitude in hundred-thousandths of
		// a degree. Here 5°30' W is -5.5 × 100000 = -550000 and 50°15' S is -50.25 × 100000 =
		// -5025000; the name and a zero byte follow.
		byte[] record = new byte[] { 2 }.Concat(BitConverter.GetBytes(14 + text.Length)).Concat(BitConverter.GetBytes(-550000))
			.Concat(BitConverter.GetBytes(-5025000)).Concat(text).Concat(new byte[] { 0 }).ToArray();
		Assert.Equal(record, File.ReadAllBytes(Path.Combine(Fixture.Dir, "GPS2Blue.ov2")));
		// The bitmap next to the map must be a byte-for-byte copy of the one in the program
		// folder.
		Assert.Equal(File.ReadAllBytes(Path.Combine(Fixture.Bin, "GPS2Blue.bmp")), File.ReadAllBytes(Path.Combine(Fixture.Dir, "GPS2Blue.bmp")));
	}
}
