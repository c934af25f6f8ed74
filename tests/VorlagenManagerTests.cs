/*
 * xUnit tests for the template manager Form1 of vorlagenManager, its folder dialog dirSetup and
 * the file search DirSearcher. Each Form1 test starts with Install. Install runs the installer
 * program with a language and a branding and stores template folders as pfad0, pfad1 ... in the
 * current user's registry. The tests then check the listed names, texts, preview, opening of a
 * template, saving and the second-instance rule. Form1 counts any further Form1 of a process as a
 * second instance, so each Form1 test carries its own Start trait and runs in a fresh process with
 * an empty registry. Folders are made under HOME, which is deleted after each start.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using vorlagenManager;
using Xunit;

namespace Tests
{
	public class VorlagenManagerTests
	{
		// Ein neuer Ordner mit diesen leeren Dateien, unter HOME, das nach jedem Start gelöscht wird
		static string Folder(params string[] files)
		{
			// A GUID name keeps the folders of one start apart; the files stay empty, since the
			// search goes by name only.
			string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string file in files)
				File.WriteAllText(Path.Combine(dir, file), "");
			return dir;
		}

		// Was der Installer schreibt, und die gespeicherten Vorlagenordner pfad0, pfad1 ...
		static void Install(string language, string branding, params string[] paths)
		{
			// Writes language and branding to HKLM in this process's registry, where Form1 reads
			// them.
			Installer.Program.Main(new[] { language, branding });
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\evlaro\vorlagenManager");
			// Empty strings are stored too, so V5 can put gaps into the sequence.
			for (int i = 0; i < paths.Length; i++)
				key.SetValue("pfad" + i, paths[i]);
			key.Close();
		}

		static string[] Names(Form1 form)
		{
			// Item texts of the ListView vList, in display order.
			return Ui.Find<ListView>(form, "vList").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
		}

		static bool ClickOk(Form dialog)
		{
			// Returns true so the Watch handles each dialog only once; First throws if no button
			// reads "OK".
			dialog.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
			return true;
		}

		[Fact, Trait("Start", "vorlagenManager V1")]
		public void V1_Start_ListsTheTemplatesOfAllFolders()
		{
			// The language is given as " FR", and the test expects the French texts anyway.
			// Folders come from the stored path, Office's user and shared template keys, and the
			// templates folder in the working directory. ~$a.doc and notes.txt must not be listed.
			Install(" FR", "Elveren", Folder("a.doc", "~$a.doc", "notes.txt"));
			RegistryKey office = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\11.0\Common\General");
			office.SetValue("UserTemplates", Folder("c.odt"));
			office.SetValue("SharedTemplates", Folder("b.xls"));
			office.Close();
			Directory.CreateDirectory("templates");
			File.WriteAllText("templates/d.dot", "");
			// The templates folder lies in the working directory, not under HOME, so it is removed
			// here.
			try
			{
				Form1 form = new Form1();
				form.Show();
				Assert.Equal(new[] { "a.doc", "b.xls", "c.odt", "d.dot" }, Names(form));
				Assert.Equal("Gestionnaire de modèles", form.Text);
				Assert.Equal("Utiliser ce modèle", Ui.Find<Button>(form, "btnUse").Text);
				// The expected back colour for this branding; V1_FirstRun expects a different one
				// for its branding.
				Assert.Equal(Color.FromArgb(255, 214, 204).ToArgb(), form.BackColor.ToArgb());
				form.Close();
			}
			finally
			{
				Directory.Delete("templates", true);
			}
		}

		[Fact, Trait("Start", "vorlagenManager first run")]
		public void V1_FirstRun_AsksForTheTemplateFolder()
		{
			Install("de", "evlaro");
			// No folder is stored, so Form1 asks for one. USERPROFILE is set to a folder with
			// a.dot, and the test expects that file once the dialog is confirmed.
			Environment.SetEnvironmentVariable("USERPROFILE", Folder("a.dot"));
			Form1 form;
			// Must exist before new Form1, as the folder dialog opens inside the constructor and
			// blocks it.
			using (new Watch("DialogForm", ClickOk))
				form = new Form1();
			Assert.Equal(new[] { "a.dot" }, Names(form));
			Assert.Equal(Color.FromArgb(228, 219, 210).ToArgb(), form.BackColor.ToArgb());
		}

		[Fact]
		public void V1_WithoutInstallation_SaysSoInsteadOfCrashing()
		{
			// Ein eigener Prozess mit leerer Registry; Monos --trace meldet den Aufruf der MessageBox, die dann wartet.
			ProcessStartInfo info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
				"--trace=M:System.Windows.Forms.MessageBox:Show \"" + typeof(Form1).Assembly.Location + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder(), "registry");
			Process start = Process.Start(info);
			string line;
			while ((line = start.StandardOutput.ReadLine()) != null && !line.Contains("MessageBox:Show"))
			{
			}
			// Null means output ended without the call, and the assertion below then fails;
			// otherwise the waiting process is killed.
			if (line != null)
				start.Kill();
			Assert.Contains("Fehlerhafte Installation, Regkey existiert nicht!", line);
		}

		[Fact, Trait("Start", "vorlagenManager V2")]
		public void V2_Preview_ShowsTheThumbnailOrSaysThereIsNone()
		{
			string dir = Folder("a.doc");
			// b.odt is a zip with only Thumbnails/thumbnail.png, a 10×14 red image, the entry
			// ThumbnailCreator reads; a.doc has none.
			using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(dir, "b.odt")), ZipArchiveMode.Create))
			using (Stream entry = zip.CreateEntry("Thumbnails/thumbnail.png").Open())
			using (Bitmap red = new Bitmap(10, 14))
			using (MemoryStream png = new MemoryStream())
			{
				using (Graphics graphics = Graphics.FromImage(red))
					graphics.Clear(Color.Red);
				red.Save(png, ImageFormat.Png);
				png.WriteTo(entry);
			}
			Install("de", "evlaro", dir);
			Form1 form = new Form1();
			form.Show();
			ListView list = Ui.Find<ListView>(form, "vList");
			Label label = Ui.Find<Label>(form, "label1");
			PictureBox preview = Ui.Find<PictureBox>(form, "imgPreview");
			list.Items[1].Selected = true;
			Assert.False(label.Visible);
			// Items[1] is b.odt, and the test expects its thumbnail drawn red at pixel 100,150.
			Assert.Equal(Color.Red.ToArgb(), Ui.Paint(preview).GetPixel(100, 150).ToArgb());
			// Neuzeichnen hinterlässt keine Bildkopien: 200 Mal bleiben unter 20 MB.
			long memory = Process.GetCurrentProcess().PrivateMemorySize64;
			for (int i = 0; i < 200; i++)
				Ui.Paint(preview).Dispose();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// long.MinValue as the lower bound accepts any shrinking; only growth above 20,000,000
			// bytes fails.
			Assert.InRange(Process.GetCurrentProcess().PrivateMemorySize64 - memory, long.MinValue, 20000000);
			// a.doc gives no thumbnail, so the label shows the no-preview text instead.
			list.Items[0].Selected = true;
			Assert.Equal("Dokument hat keine Vorschau", label.Text);
			Assert.True(label.Visible);
			list.SelectedItems.Clear();
			// With no selection, a click resets the label to empty and the preview to white.
			Ui.Click(list);
			Assert.Equal("", label.Text);
			Assert.Equal(Color.White.ToArgb(), Ui.Paint(preview).GetPixel(100, 150).ToArgb());
			form.Close();
		}

		[Fact, Trait("Start", "vorlagenManager V3")]
		public void V3_Use_OpensTheSelectedTemplateAndCloses()
		{
			// Mono öffnet keine Dokumente (NOTES.md), startet aber eine ausführbare Datei.
			string dir = Folder();
			File.WriteAllText(Path.Combine(dir, "brief.vor"), "#!/bin/sh\n");
			Process.Start("chmod", "+x " + Path.Combine(dir, "brief.vor")).WaitForExit();
			Install("de", "evlaro", dir);
			Form1 form = new Form1();
			form.Show();
			// With nothing selected, btnUse leaves the form open; after the only item is selected
			// it opens the file and closes the form.
			Ui.Find<Button>(form, "btnUse").PerformClick();
			Assert.False(form.IsDisposed);
			Ui.Find<ListView>(form, "vList").Items[0].Selected = true;
			Ui.Find<Button>(form, "btnUse").PerformClick();
			Assert.True(form.IsDisposed);
		}

		[Fact, Trait("Start", "vorlagenManager V4")]
		public void V4_DirSetup_OkRebuildsAndSaves_CancelKeepsAll()
		{
			string first = Folder("a.doc", "a.rtf"), second = Folder("b.rtf");
			Install("de", "evlaro", first);
			Form1 form = new Form1();
			form.Show();
			// Adds a second folder, adds *.rtf, removes *.doc and presses OK. The list then holds
			// only the .rtf files of both folders, and pfad1 and extFiles are saved.
			using (new Watch("dirSetup", window =>
			{
				dirSetup setup = (dirSetup)window;
				setup.listBox1.Items.Add(second);
				Ui.Find<TextBox>(setup, "txtExt").Text = "*.rtf";
				setup.btnAddExt.PerformClick();
				// Works by value because listBox2 holds the pattern strings themselves.
				setup.listBox2.SelectedItem = "*.doc";
				setup.btnDelExt.PerformClick();
				setup.button1.PerformClick();
				return true;
			}))
				Ui.Find<Button>(form, "btnDirSetup").PerformClick();
			Assert.Equal(new[] { "a.rtf", "b.rtf" }, Names(form));
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\evlaro\vorlagenManager");
			Assert.Equal(second, key.GetValue("pfad1"));
			Assert.Contains("*.rtf", ((string)key.GetValue("extFiles")).Split(';'));
			Assert.DoesNotContain("*.doc", ((string)key.GetValue("extFiles")).Split(';'));
			key.Close();
			// Cancel after emptying the folder list must change nothing in the shown list.
			using (new Watch("dirSetup", window =>
			{
				dirSetup setup = (dirSetup)window;
				setup.listBox1.Items.Clear();
				setup.btnCancel.PerformClick();
				return true;
			}))
				Ui.Find<Button>(form, "btnDirSetup").PerformClick();
			Assert.Equal(new[] { "a.rtf", "b.rtf" }, Names(form));
			form.Close();
		}

		[Fact, Trait("Start", "vorlagenManager V5")]
		public void V5_Closing_SavesTheFoldersWithoutGapsOrTwins()
		{
			string first = Folder(), second = Folder();
			// pfad2 ist pfad1 in anderer Schreibweise, pfad0 und pfad3 sind leer.
			Install("de", "evlaro", "", first, first.ToUpper() + "\\", "", second);
			Form1 form = new Form1();
			form.Show();
			form.Close();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\evlaro\vorlagenManager");
			Assert.Equal(new[] { first, second, "", "", "", "", "", "", "", "" }, Enumerable.Range(0, 10).Select(i => key.GetValue("pfad" + i)));
			// No extFiles was stored before, so the saved list comes from the standard patterns,
			// among them *.odt.
			Assert.Contains("*.odt", ((string)key.GetValue("extFiles")).Split(';'));
		}

		[Fact, Trait("Start", "vorlagenManager V6")]
		public void V6_SecondInstance_ClosesItself()
		{
			Install("de", "evlaro", Folder());
			Form1 first = new Form1();
			first.Show();
			// Application.Run ends because the second Form1 closes itself, while the first stays
			// open.
			Form1 second = new Form1();
			Application.Run(second);
			Assert.True(second.IsDisposed);
			Assert.False(first.IsDisposed);
		}

		[Fact]
		public void DirSetup_ButtonsEditTheLists()
		{
			// Used without Form1; "en" selects the English texts in the constructor.
			dirSetup setup = new dirSetup("en");
			setup.Show();
			Assert.Equal("Cancel", setup.btnCancel.Text);
			TextBox ext = Ui.Find<TextBox>(setup, "txtExt");
			// A lone space trims to empty and adds nothing.
			ext.Text = " ";
			setup.btnAddExt.PerformClick();
			Assert.Empty(setup.listBox2.Items);
			ext.Text = "*.rtf";
			setup.btnAddExt.PerformClick();
			Assert.Equal(new[] { "*.rtf" }, setup.listBox2.Items.Cast<string>());
			setup.listBox2.SelectedIndex = 0;
			setup.btnDelExt.PerformClick();
			Assert.Empty(setup.listBox2.Items);
			setup.btnStandard.PerformClick();
			// The number of patterns in dirSetup's standard list.
			Assert.Equal(13, setup.listBox2.Items.Count);
			// The folder dialog is modal, so the Watch confirms it; the test then expects one path
			// in the list.
			using (new Watch("DialogForm", ClickOk))
				setup.btnAddDir.PerformClick();
			Assert.Equal(1, setup.listBox1.Items.Count);
			setup.listBox1.SelectedIndex = 0;
			setup.btnDelDir.PerformClick();
			Assert.Empty(setup.listBox1.Items);
			setup.Close();
		}

		[Fact]
		public void DirSearcher_FindsEachPatternOfTheList()
		{
			// Extensions is a ;-separated list of patterns; c.txt matches neither.
			DirSearcher searcher = new DirSearcher(Folder("a.doc", "b.odt", "c.txt"));
			searcher.Extensions = "*.doc;*.odt";
			searcher.SearchFiles(false);
			Assert.Equal(new[] { "a.doc", "b.odt" }, searcher.Files.Cast<FileInfo>().Select(file => file.Name).OrderBy(name => name));
			// An empty list matches every file, so all three are found.
			searcher.Extensions = "";
			searcher.SearchFiles(false);
			Assert.Equal(3, searcher.Files.Count);
		}

		[Fact]
		public void DirSearcher_SearchesSubfoldersOnlyWhenAsked()
		{
			string dir = Folder("a.doc");
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.WriteAllText(Path.Combine(dir, "sub", "b.doc"), "");
			DirSearcher searcher = new DirSearcher(dir);
			searcher.Extensions = "*.doc";
			searcher.SearchFiles(true);
			// The order of the found files is not assumed, hence the sort.
			Assert.Equal(new[] { "a.doc", "b.doc" }, searcher.Files.Cast<FileInfo>().Select(file => file.Name).OrderBy(name => name));
			// A second search without subfolders replaces the earlier result instead of adding to
			// it.
			searcher.SearchFiles(false);
			Assert.Equal(new[] { "a.doc" }, searcher.Files.Cast<FileInfo>().Select(file => file.Name));
		}
	}
}
