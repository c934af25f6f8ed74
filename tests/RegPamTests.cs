/*
 * xUnit tests that drive the registration window Form1 of RegPAM through its controls, found by
 * name with Ui.Find. They check texts, input rules, the exchange with the registration server and
 * closing. The Trait "Start" on a test names the command-line arguments (language, branding,
 * optionally an XML file) of the separate process it runs in. A test without it runs under the
 * default arguments of tests/Program.cs. Windows that would block a test are closed by Watch
 * objects, which also record message texts. Server tests first call UseServer so that the HTTP
 * requests reach the server program running inside this process.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RegPAM;
using Xunit;

namespace Tests
{
	public class RegPamTests
	{
		/// <summary>
		/// Zero until UseServer starts the server; being static, it keeps one server per process
		/// for all its tests.
		/// </summary>
		static int port;

		// Startet den Stand-in des Registrierungsservers einmal je Prozess und leitet RegPAMs Anfragen
		// über den Proxy dorthin, wie es http_proxy beim Start des Programms tut.
		static void UseServer()
		{
			if (port == 0)
			{
				// Binding to port 0 lets the system pick a free port; the listener is stopped at
				// once and only the number is kept for the server.
				TcpListener free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				port = ((IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				// The server's Main loops forever on GetContext, so it runs on a background thread
				// that does not keep the process alive at its end.
				new Thread(() => RegServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
			}
			// Set on every call, not only the first, because R7 replaces DefaultWebProxy with a
			// port where nobody listens.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
		}

		// Ein neuer Kunde mit allen Pflichtfeldern; die AGB sind noch nicht angehakt.
		static Form1 NewCustomer(string user)
		{
			// Shows the form and checks rdNew before filling the fields, then NewCustomer returns
			// it with the terms box still unchecked.
			Form1 form = new Form1();
			form.Show();
			Ui.Find<RadioButton>(form, "rdNew").Checked = true;
			// Alternates control name and text, so the loop steps by 2: fields[0] is the name
			// txUser, fields[1] its value.
			string[] fields = { "txUser", user, "txFirma", "Muster GmbH", "txAnrede", "Herr", "txVorname", "Max",
				"txNachname", "Muster", "txStrasse", "Hauptstr. 1", "txPlz", "12345", "txOrt", "Berlin", "txLand", "Deutschland",
				"txLanguage", "Deutsch", "txTelefon", "030 123456", "txMail", "max@example.org", "txtRedoEmail", "max@example.org" };
			for (int i = 0; i < fields.Length; i += 2)
				Ui.Find<Control>(form, fields[i]).Text = fields[i + 1];
			return form;
		}

		/// <summary>
		/// An empty trait value gives a start with no arguments at all.
		/// </summary>
		[Fact, Trait("Start", "")]
		public void R1_WithoutInstallerArguments_SaysSoAndCloses()
		{
			Form1 form;
			using (Watch boxes = Watch.MessageBoxes())
			{
				form = new Form1();
				// Returns only once the form has closed itself after the one message box, which
				// the Watch has closed and recorded.
				Application.Run(form);
				Assert.Equal(new[] { "Kann nur vom Installer aus gestartet werden!" }, boxes.Messages);
			}
			Assert.True(form.IsDisposed);
		}

		/// <summary>
		/// English texts, and a layout that puts txOrt above txPlz (Top 184 against 208) and hides
		/// the language and tax fields.
		/// </summary>
		[Fact, Trait("Start", "en webpost")]
		public void R2_TextsAndListsFromTheLanguageFile_WebpostLayout()
		{
			Form1 form = new Form1();
			form.Show();
			Ui.Find<RadioButton>(form, "rdNew").Checked = true;
			Assert.Equal("Setup - Registration", form.Text);
			Assert.Equal("New Webpost customer", Ui.Find<Control>(form, "rdNew").Text);
			Assert.Equal("Register", Ui.Find<Control>(form, "btnOk").Text);
			// Entries 0 to 16; index 14 is the e-mail code that the server's refusal method
			// returns.
			Assert.Equal(17, form.errStr.Count);
			Assert.Equal("The e-mail field is invalid.", form.errStr[14]);
			Assert.Equal(new[] { "Mr", "Mrs", "Ms", "Company" }, Ui.Find<ComboBox>(form, "txAnrede").Items.Cast<string>());
			Assert.Equal("United Kingdom", Ui.Find<ComboBox>(form, "txLand").Text);
			Assert.Equal("English", Ui.Find<ComboBox>(form, "txLanguage").Text);
			Assert.False(Ui.Find<Control>(form, "txLanguage").Visible);
			Assert.Equal(184, Ui.Find<Control>(form, "txOrt").Top);
			Assert.Equal(208, Ui.Find<Control>(form, "txPlz").Top);
			Assert.False(Ui.Find<Control>(form, "txtSteuer").Visible);
			form.Close();
		}

		/// <summary>
		/// This branding hides the title field while the first-name field stays visible.
		/// </summary>
		[Fact, Trait("Start", "de webpost_be")]
		public void R2_WebpostBe_HasNoTitle()
		{
			Form1 form = new Form1();
			form.Show();
			Ui.Find<RadioButton>(form, "rdNew").Checked = true;
			Assert.Equal("Neuer Webpost - Kunde", Ui.Find<Control>(form, "rdNew").Text);
			Assert.False(Ui.Find<Control>(form, "txTitel").Visible);
			Assert.True(Ui.Find<Control>(form, "txVorname").Visible);
			form.Close();
		}

		/// <summary>
		/// Here rdNew is already checked when the form is shown, with its group and heading text
		/// visible.
		/// </summary>
		[Fact, Trait("Start", "de renlarex")]
		public void R2_Renlarex_StartsWithTheNewCustomer()
		{
			Form1 form = new Form1();
			form.Show();
			Assert.Equal("Neuer DravaZo - Kunde", Ui.Find<Control>(form, "rdNew").Text);
			Assert.True(Ui.Find<RadioButton>(form, "rdNew").Checked);
			Assert.True(Ui.Find<Control>(form, "grpNew").Visible);
			Assert.Equal("Geben Sie zur Registrierung Ihre Anschrift und Kontaktdaten an.", Ui.Find<Control>(form, "lbHead2").Text);
			form.Close();
		}

		/// <summary>
		/// All fields are filled and the terms box is checked, yet OK stays disabled. It is enabled
		/// only once chkPrivat puts its prompt into the tax field, a tax number is typed and the
		/// zip is purely numeric: "0010O" ends in the letter O and fails, while "00100" passes.
		/// </summary>
		[Fact, Trait("Start", "en webpost_it")]
		public void R6_WebpostIt_NeedsTaxNumberAndNumericZip()
		{
			Form1 form = NewCustomer("maxmuster");
			Button ok = Ui.Find<Button>(form, "btnOk");
			TextBox steuer = Ui.Find<TextBox>(form, "txtSteuer");
			Ui.Find<CheckBox>(form, "chkAGB").Checked = true;
			Assert.Equal("New Webpost customer", Ui.Find<Control>(form, "rdNew").Text);
			Assert.True(steuer.Visible);
			Assert.False(ok.Enabled);
			Ui.Find<CheckBox>(form, "chkPrivat").Checked = true;
			Assert.Equal("please enter fiscal code number here", steuer.Text);
			steuer.Text = "RSSMRA80A01H501U";
			Ui.Find<TextBox>(form, "txPlz").Text = "0010O";
			Assert.False(ok.Enabled);
			Ui.Find<TextBox>(form, "txPlz").Text = "00100";
			Assert.True(ok.Enabled);
			form.Close();
		}

		/// <summary>
		/// A language code with no file: Form1 shows one error box and writes its built-in texts to
		/// "dump" in the working directory. That file is deleted before and after, so an old one
		/// cannot make the test pass.
		/// </summary>
		[Fact, Trait("Start", "xx evlaro")]
		public void R3_LanguageWithoutFile_ShowsTheErrorAndDumpsTheTexts()
		{
			File.Delete("dump");
			using (Watch boxes = Watch.MessageBoxes())
			{
				new Form1().Dispose();
				Assert.StartsWith("Fehler beim Laden von Sprachdatei für xx\n", boxes.Messages.Single());
			}
			string[] dump = File.ReadAllLines("dump");
			File.Delete("dump");
			Assert.Equal(new[] { "Setup - Registrierung", "Registriere..." }, dump.Take(2));
			Assert.Equal(17, dump.Count(line => line.StartsWith("errStr=")));
			Assert.Contains("btnOk=Ok|Registrieren", dump);
			Assert.Contains("rdNew=Neuer Print&Mail - Kunde", dump);
			Assert.Contains("btnExternUrl=Registrierungseite im Browser öffnen", dump);
			// After the first two plain lines, every line has the form name=text.
			Assert.All(dump.Skip(2), line => Assert.Contains("=", line));
		}

		/// <summary>
		/// The third argument names an XML file whose values already fill the fields in the
		/// constructor, before any Show.
		/// </summary>
		[Fact, Trait("Start", "de evlaro prefill.xml")]
		public void R4_XmlArgument_FillsTheFields()
		{
			Form1 form = new Form1();
			string[] expected = { "txUser", "maxmuster", "txFirma", "Muster GmbH", "txAnrede", "Herr", "txNachname", "Muster",
				"txVorname", "Max", "txStrasse", "Hauptstr. 1", "txPlz", "12345", "txOrt", "Berlin", "txLand", "Deutschland",
				"txTelefon", "030 123456", "txMail", "max@example.org" };
			for (int i = 0; i < expected.Length; i += 2)
				Assert.Equal(expected[i + 1], Ui.Find<Control>(form, expected[i]).Text);
			form.Dispose();
		}

		/// <summary>
		/// No Start trait, so both serials run under the default arguments, and neither enables
		/// btnOk.
		/// </summary>
		[Theory]
		[InlineData("1234-5678")]
		[InlineData("ABCD-EFGH-IJKL-MNOP")]
		public void R5_RefusedSerial_KeepsOkDisabled(string serial)
		{
			Form1 form = new Form1();
			form.Show();
			Ui.Find<TextBox>(form, "txSeriennummer").Text = serial;
			Assert.False(Ui.Find<Button>(form, "btnOk").Enabled);
			form.Close();
		}

		/// <summary>
		/// The server refuses with code 0: no message box appears, no serial is kept and the
		/// installer key in HKLM is still absent.
		/// </summary>
		[Fact]
		public void R6_NewCustomer_ServerRefusesQuietlyAndNothingIsSaved()
		{
			UseServer();
			Form1 form = NewCustomer("maxmuster");
			// Ein # im Adresszusatz darf die folgenden Felder (agbAkzeptiert ...) nicht abschneiden.
			Ui.Find<TextBox>(form, "txStrasse2").Text = "Hinterhaus #3";
			Button ok = Ui.Find<Button>(form, "btnOk");
			Assert.Equal("Registrieren", ok.Text);
			// Still disabled because NewCustomer leaves the terms box unchecked.
			Assert.False(ok.Enabled);
			Ui.Find<CheckBox>(form, "chkAGB").Checked = true;
			Assert.True(ok.Enabled);
			Label status = null;
			// Two watchers at once: one records message boxes, the other keeps the status label of
			// registriereForm, which is read after that window has gone.
			using (Watch boxes = Watch.MessageBoxes())
			using (new Watch("registriereForm", window => (status = Ui.Find<Label>(window, "rf_lbStatus")) != null))
			{
				ok.PerformClick();
				Assert.Empty(boxes.Messages);
			}
			// Code 0 setzt den allgemeinen Text und schließt das Fenster ohne Meldung.
			Assert.Equal(form.errStr[0], status.Text);
			// An empty serial and an enabled button leave the user free to try again.
			Assert.Equal("", form.serial);
			Assert.True(ok.Enabled);
			Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\evlaro"));
			form.Close();
		}

		[Fact]
		public void R6_RefusalCode_ShowsItsTextInAMessageBox()
		{
			UseServer();
			// The space in "max muster" fails the server's letters-and-digits rule, so it answers
			// code 2 and the box shows that code's text.
			Form1 form = NewCustomer("max muster");
			Ui.Find<CheckBox>(form, "chkAGB").Checked = true;
			using (Watch boxes = Watch.MessageBoxes())
			{
				Ui.Find<Button>(form, "btnOk").PerformClick();
				Assert.Equal(new[] { "Benutzername ist ungültig.\nBitte benutzen Sie nur die Zeichen a-z, A-Z und 0-9!" }, boxes.Messages);
			}
			Assert.Equal("", form.serial);
			Assert.True(Ui.Find<Button>(form, "btnOk").Enabled);
			form.Close();
		}

		[Fact]
		public void R6_CheckEingabe_MailTwiceAndFirmaOrPrivat()
		{
			Form1 form = NewCustomer("maxmuster");
			Button ok = Ui.Find<Button>(form, "btnOk");
			Ui.Find<CheckBox>(form, "chkAGB").Checked = true;
			Assert.True(ok.Enabled);
			Ui.Find<TextBox>(form, "txtRedoEmail").Text = "moritz@example.org";
			Assert.False(ok.Enabled);
			Ui.Find<TextBox>(form, "txtRedoEmail").Text = " MAX@example.org";
			Assert.True(ok.Enabled);
			Ui.Find<TextBox>(form, "txFirma").Text = "";
			Assert.False(ok.Enabled);
			Ui.Find<CheckBox>(form, "chkPrivat").Checked = true;
			Assert.True(ok.Enabled);
			Assert.True(Ui.Find<TextBox>(form, "txFirma").ReadOnly);
			form.Close();
		}

		[Fact]
		public void R7_NoServer_WindowGrowsWithTheGeneralErrorAndTheButton()
		{
			// Auf Port 1 antwortet niemand.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
			Form1 form = NewCustomer("maxmuster");
			Ui.Find<CheckBox>(form, "chkAGB").Checked = true;
			string status = null;
			bool buttonShown = false;
			using (new Watch("registriereForm", window =>
			{
				// Earlier ticks return false and are tried again until the window reaches the
				// grown height 96 + 56.
				if (window.Height != 96 + 56)
					return false;
				status = Ui.Find<Label>(window, "rf_lbStatus").Text;
				// The button counts as shown when its bottom edge lies inside the client area.
				buttonShown = Ui.Find<Button>(window, "btnExternUrl").Bottom <= window.ClientSize.Height;
				// Closing the modal window lets PerformClick return to the test.
				window.Close();
				return true;
			}))
				Ui.Find<Button>(form, "btnOk").PerformClick();
			Assert.Equal(form.errStr[0], status);
			Assert.True(buttonShown);
			Assert.True(Ui.Find<Button>(form, "btnOk").Enabled);
			form.Close();
		}

		[Fact]
		public void R9_Cancel_SetsExitCodeOneAndCloses()
		{
			Form1 form = new Form1();
			form.Show();
			Ui.Find<Button>(form, "btnCancel").PerformClick();
			// Reset so that this process's exit code, which tests/Program.cs counts as a failure
			// when not 0, reflects only real failures.
			Assert.Equal(1, Environment.ExitCode);
			Environment.ExitCode = 0;
			Assert.True(form.IsDisposed);
		}
	}
}
