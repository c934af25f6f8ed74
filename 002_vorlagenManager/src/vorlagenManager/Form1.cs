/*
 * Shows a single-instance window that lists template files from several folders, shows a preview
 * of the selected file and opens it with its associated program. The constructor takes a named
 * mutex, reads language and branding from the machine registry, then merges folders into
 * vorlagenPfade from the saved user settings, per-version Common\General registry values, an
 * optional folder dialog and the vorlagen/templates folders beside the executable. addVorlagen
 * scans each folder with the pattern list extFiles and stores each file's full path in its item's
 * Tag. Selecting an item loads a bitmap into bmp, which imgPreview_Paint draws, and closing writes
 * folders and patterns back to the user registry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using vbAccelerator.Components.Shell;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;

namespace vorlagenManager
{
	/// <summary>
	/// Zusammenfassung für Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		public const uint SW_NORMAL = 1;

		/// <summary>
		/// Mirrors the native shell-execute structure, so field order and sequential layout must
		/// match it, and CharSet.Auto must agree with the DllImport so strings marshal at the same
		/// width.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public struct ShellExecuteInfo
		{
			public int Size; // Marshal.SizeOf(typeof(ShellExecuteInfo))
			public uint Mask;
			public IntPtr hwnd;
			public string Verb;
			public string File;
			public string Parameters;
			public string Directory;
			public uint Show;
			public IntPtr InstApp;
			public IntPtr IDList;
			public string Class;
			public IntPtr hkeyClass;
			public uint HotKey;
			public IntPtr Icon;
			public IntPtr Monitor;
		}

		/// <summary>
		/// Called only as the fallback in vList_DoubleClick, with the "openas" verb.
		/// </summary>
		[DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		public static extern bool ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);
	
		private System.Windows.Forms.Button btnUse;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.PictureBox imgPreview;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView vList;
		private vbAccelerator.Components.Shell.ThumbnailCreator t;
		/// <summary>
		/// Created with initiallyOwned true and kept in a field for the form's lifetime, so a
		/// second process using the same name gets isntNew false.
		/// </summary>
		private Mutex mutex;
		/// <summary>
		/// Set in the constructor and read by waitTimer_Tick, which closes the form once the
		/// message loop is running.
		/// </summary>
		private bool abortStart;
		private System.Windows.Forms.ImageList vImages;
		private System.Windows.Forms.ImageList vImagesSmall;
		/// <summary>
		/// Current preview bitmap: replaced and disposed in listView1_SelectedIndexChanged, drawn
		/// by imgPreview_Paint and set to null by vList_Click.
		/// </summary>
		private Bitmap bmp;
		private System.Windows.Forms.FolderBrowserDialog folderBrowser;
		private System.Windows.Forms.Timer waitTimer;

		public string sprache;
		private System.Windows.Forms.Timer oleTimer;
		private string workPath;
		private string userName;
		private System.Windows.Forms.Button btnDirSetup;
		private Image thumb;
		/// <summary>
		/// Folder strings to scan. The constructor skips exact duplicates, loadConfig skips
		/// duplicates that differ only in case or outer backslashes, and saveConfig persists them
		/// as pfad0, pfad1, and so on.
		/// </summary>
		private ArrayList vorlagenPfade;
		private bool doDrag;
		private string branding;
		/// <summary>
		/// Drag position in screen coordinates, derived from the mouse offset plus the form's
		/// Left/Top.
		/// </summary>
		private int aktX;
		private int aktY;
		private int oldX;
		private int oldY;
		/// <summary>
		/// Semicolon-separated file patterns, e.g. "*.xls;*.doc", set by loadConfig and the
		/// directory dialog.
		/// </summary>
		private string extFiles;
		private System.Drawing.Image appIcon;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public Form1()
		{
			bool isntNew;

			mutex = new Mutex(true, "vorlagenManager PaM", out isntNew);
			// The form is not closed here; abortStart lets waitTimer_Tick close it after
			// Application.Run has started.
			if(!isntNew)
			{
				abortStart = true;
			}
			else
			{
				abortStart = false;
			}

			t = new ThumbnailCreator();

			try
			{
				// Relative icon paths resolve against the working directory; if pm.ico is also
				// missing, the exception leaves the constructor.
				this.Icon = new System.Drawing.Icon("App_Vorlagen.ico");
			}
			catch(Exception)
			{this.Icon = new System.Drawing.Icon("pm.ico");}

			string registryPath2 = @"Software\evlaro";
			Microsoft.Win32.RegistryKey localKey2 = null;

			try
			{
				localKey2 = Registry.LocalMachine.OpenSubKey(@"Software\evlaro");
				// Fehlt der Schlüssel, gibt OpenSubKey null zurück, und Close wirft.
				localKey2.Close();
			}
			catch
			{
				MessageBox.Show("Fehlerhafte Installation, Regkey existiert nicht!");
				this.Close();
				// Close allein beendet den Start im Konstruktor nicht.
				Environment.Exit(1);
			}

			// Reopened read-only after the existence check above has passed.
			localKey2 = Registry.LocalMachine.OpenSubKey(registryPath2);

			// Defaults to "de" when the value is missing; lowercased and trimmed so that " FR"
			// matches the "fr" comparisons below.
			this.sprache = (string)localKey2.GetValue("language","de");
			this.sprache = this.sprache.ToLower().Trim();

			this.branding = (string)localKey2.GetValue("branding","evlaro");
			this.branding = this.branding.ToLower().Trim();
			localKey2.Close();

			this.doDrag = false;

			InitializeComponent();

			// Only this exact branding value keeps the designer button colors; any other value
			// gets the second scheme.
			if(this.branding == "elveren")
			{
				this.BackColor = Color.FromArgb(255,214,204);
			}
			else
			{
				this.BackColor = Color.FromArgb(228,219,210);

				this.btnDirSetup.ForeColor = Color.White;
				this.btnDirSetup.BackColor = Color.FromArgb(145,133,143);

				this.btnUse.ForeColor = Color.White;
				this.btnUse.BackColor = Color.FromArgb(145,133,143);
			}

			// Directory of the executable with its trailing backslash, e.g. C:\App\vm.exe gives
			// C:\App\.
			this.workPath = Application.ExecutablePath.Substring(0,Application.ExecutablePath.LastIndexOf("\\")+1);
			this.userName = Environment.UserName;
			this.vorlagenPfade = new ArrayList();

			// Must run after vorlagenPfade exists, since loadConfig adds to it, and before
			// scanning, since it sets extFiles.
			this.loadConfig();

			string userProfile = "";

			// Suchen anhand der Registryeinträge HKCU/Software/Microsoft/Office/[Version]/Common/General
			ArrayList keys = new ArrayList();
			keys.Add(@"Software\Microsoft\Office\7.0\Common\General");
			keys.Add(@"Software\Microsoft\Office\8.0\Common\General");
			keys.Add(@"Software\Microsoft\Office\9.0\Common\General");
			keys.Add(@"Software\Microsoft\Office\10.0\Common\General");
			keys.Add(@"Software\Microsoft\Office\11.0\Common\General");

			// Each version key is checked for UserTemplates and then SharedTemplates; Contains
			// compares exact strings, so paths that differ in case or a trailing backslash are
			// both kept.
			foreach(string registryPath in keys)
			{
				string path;
				string path2;
				Microsoft.Win32.RegistryKey localKey = null;

				try
				{
					localKey = Registry.CurrentUser.OpenSubKey(registryPath);
				}
				catch
				{}

				if(localKey != null)
				{
					if(localKey.GetValue("UserTemplates",null)!=null)
					{
						path = (string)localKey.GetValue("UserTemplates");
						if(! vorlagenPfade.Contains(path))
						{
							vorlagenPfade.Add(path);
						}
					}
					localKey.Close();
				}

				try
				{
					localKey = Registry.CurrentUser.OpenSubKey(registryPath);
				}
				catch
				{}

				if(localKey != null)
				{
					if(localKey.GetValue("SharedTemplates",null)!=null)
					{
						path2 = (string)localKey.GetValue("SharedTemplates");
						if(! vorlagenPfade.Contains(path2))
						{
							vorlagenPfade.Add(path2);
						}
					}
					localKey.Close();
				}
			}

			// Asks for a folder only on a first run: no folder found so far and no per-user ini
			// file beside the executable; a cancelled dialog adds nothing.
			if((vorlagenPfade.Count == 0) && !File.Exists(workPath+"vorlagenManager-"+this.userName+".ini"))
			{
				userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
				folderBrowser.SelectedPath = userProfile;
				folderBrowser.ShowNewFolderButton = true;

				// Languages without a branch here, including "de" and "it", keep the designer's
				// German description.
				if(this.sprache == "fr")
				{
					folderBrowser.Description	= "Sélectionnez s.v.p. un dossier de modèles ou créez en " +
						"un à l'emplacement de votre choix.";
				}

				if(this.sprache == "be")
				{
					folderBrowser.Description	= "Selecteer een map met templates.";
				}

				if(this.sprache == "en")
				{
					folderBrowser.Description	= "Select folder";
				}

				if(folderBrowser.ShowDialog() == DialogResult.OK)
				{
					vorlagenPfade.Add(folderBrowser.SelectedPath);
				}
			}

			// Folders bundled with the program are appended last, after registry and user choices.
			if(Directory.Exists(workPath+"vorlagen") && !vorlagenPfade.Contains(workPath+"vorlagen"))
			{
				vorlagenPfade.Add(workPath+"vorlagen");
			}

			if(Directory.Exists(workPath+"templates") && !vorlagenPfade.Contains(workPath+"templates"))
			{
				vorlagenPfade.Add(workPath+"templates");
			}

			// A folder that throws during the scan is skipped, so one missing or unreadable folder
			// does not stop the others.
			foreach(string path in this.vorlagenPfade)
			{
				try
				{
					this.addVorlagen(path);
				}
				catch
				{
				}
			}

			// A language value outside these five keeps the designer's texts.
			if(this.sprache == "de")
			{
				// Konfiguration für deutsche Oberfläche
				this.label1.Text	= "";
				this.btnUse.Text	= "Diese Vorlage benutzen";

				this.vList.Columns[0].Text = "Vorlagen";
				this.Text	= "Vorlagenmanager";
			}

			if(this.sprache == "fr")
			{
				// Konfiguration für französische Oberfläche
				this.label1.Text		= "";
				this.btnUse.Text		= "Utiliser ce modèle";
				this.vList.Columns[0].Text = "Modèle";
				this.Text	= "Gestionnaire de modèles";
				this.btnDirSetup.Text	= "Gérer les répertoires de modèles";
			}

			if(this.sprache == "en")
			{
				// Konfiguration für englische Oberfläche
				this.label1.Text		= "";
				this.btnUse.Text		= "Use this template";
				this.vList.Columns[0].Text = "Template";
				this.Text	= "Template - Manager";
				this.btnDirSetup.Text	= "Manage template directories";
			}

			if(this.sprache == "be")
			{
				// Konfiguration für flämische Oberfläche
				this.label1.Text		= "";
				this.btnUse.Text		= "Gebruik dit template";
				this.vList.Columns[0].Text = "Template";
				this.Text	= "Template manager";
				this.btnDirSetup.Text	= "Beheer de mappen van de templates";
			}
			
			if(this.sprache == "it")
			{
				// Konfiguration für italienische Oberfläche
				this.label1.Text		= "";
				this.btnUse.Text		= "Usa questo template";
				this.vList.Columns[0].Text = "Template";
				this.Text	= "Template manager";
				this.btnDirSetup.Text	= "Gestisci le directories dei template";
			}
			
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung -
		/// der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.vList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.vImages = new System.Windows.Forms.ImageList(this.components);
			this.vImagesSmall = new System.Windows.Forms.ImageList(this.components);
			this.btnUse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.imgPreview = new System.Windows.Forms.PictureBox();
			this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.waitTimer = new System.Windows.Forms.Timer(this.components);
			this.oleTimer = new System.Windows.Forms.Timer(this.components);
			this.btnDirSetup = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.imgPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// vList
			// 
			this.vList.Alignment = System.Windows.Forms.ListViewAlignment.SnapToGrid;
			this.vList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.vList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.columnHeader1});
			this.vList.FullRowSelect = true;
			this.vList.GridLines = true;
			this.vList.LargeImageList = this.vImages;
			this.vList.Location = new System.Drawing.Point(8, 16);
			this.vList.MultiSelect = false;
			this.vList.Name = "vList";
			this.vList.Size = new System.Drawing.Size(296, 312);
			this.vList.SmallImageList = this.vImagesSmall;
			this.vList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.vList.TabIndex = 1;
			this.vList.UseCompatibleStateImageBehavior = false;
			this.vList.View = System.Windows.Forms.View.Details;
			this.vList.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			this.vList.Click += new System.EventHandler(this.vList_Click);
			this.vList.DoubleClick += new System.EventHandler(this.vList_DoubleClick);
			this.vList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.vList_MouseUp);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Vorlage";
			this.columnHeader1.Width = 289;
			// 
			// vImages
			// 
			this.vImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.vImages.ImageSize = new System.Drawing.Size(105, 148);
			this.vImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// vImagesSmall
			// 
			this.vImagesSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.vImagesSmall.ImageSize = new System.Drawing.Size(16, 16);
			this.vImagesSmall.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// btnUse
			// 
			this.btnUse.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(49)), ((System.Byte)(56)), ((System.Byte)(59)));
			this.btnUse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnUse.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnUse.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
			this.btnUse.Location = new System.Drawing.Point(312, 336);
			this.btnUse.Name = "btnUse";
			this.btnUse.Size = new System.Drawing.Size(208, 24);
			this.btnUse.TabIndex = 0;
			this.btnUse.Text = "Diese Vorlage benutzen";
			this.btnUse.UseVisualStyleBackColor = false;
			this.btnUse.Click += new System.EventHandler(this.btnUse_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(352, 136);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 32);
			this.label1.TabIndex = 1;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// imgPreview
			// 
			this.imgPreview.BackColor = System.Drawing.Color.White;
			this.imgPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.imgPreview.Location = new System.Drawing.Point(312, 16);
			this.imgPreview.Name = "imgPreview";
			this.imgPreview.Size = new System.Drawing.Size(210, 312);
			this.imgPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.imgPreview.TabIndex = 0;
			this.imgPreview.TabStop = false;
			this.imgPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.imgPreview_Paint);
			// 
			// folderBrowser
			// 
			this.folderBrowser.Description = "Bitte wählen Sie einen Vorlagenordner aus oder erstellen einen neuen Ordner in ei" +
				"nem beliebigen Verzeichnis";
			this.folderBrowser.HelpRequest += new System.EventHandler(this.folderBrowser_HelpRequest);
			// 
			// waitTimer
			// 
			this.waitTimer.Enabled = true;
			this.waitTimer.Interval = 10;
			this.waitTimer.Tick += new System.EventHandler(this.waitTimer_Tick);
			// 
			// oleTimer
			// 
			this.oleTimer.Interval = 2000;
			this.oleTimer.Tick += new System.EventHandler(this.oleTimer_Tick);
			// 
			// btnDirSetup
			// 
			this.btnDirSetup.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(49)), ((System.Byte)(56)), ((System.Byte)(59)));
			this.btnDirSetup.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnDirSetup.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDirSetup.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(204)), ((System.Byte)(204)));
			this.btnDirSetup.Location = new System.Drawing.Point(8, 336);
			this.btnDirSetup.Name = "btnDirSetup";
			this.btnDirSetup.Size = new System.Drawing.Size(296, 24);
			this.btnDirSetup.TabIndex = 2;
			this.btnDirSetup.Text = "Vorlagenordner verwalten";
			this.btnDirSetup.UseVisualStyleBackColor = false;
			this.btnDirSetup.Click += new System.EventHandler(this.btnDirSetup_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(214)), ((System.Byte)(204)));
			this.ClientSize = new System.Drawing.Size(528, 368);
			this.Controls.Add(this.btnDirSetup);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.vList);
			this.Controls.Add(this.btnUse);
			this.Controls.Add(this.imgPreview);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.Text = "Vorlagenmanager";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.imgPreview)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Shares the double-click handler, so the button opens files by the same rules.
		/// </summary>
		private void btnUse_Click(object sender, System.EventArgs e)
		{
			vList_DoubleClick(sender,e);
		}

		/// <summary>
		/// Runs on every selection change; an empty selection only clears the label.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.vList.SelectedItems.Count == 0)
			{
				this.label1.Text	= "";		
				return;
			}

			if(this.sprache == "de")
			{
				this.label1.Text	= "Lade Vorschau";
			}

			if(this.sprache == "fr")
			{
				this.label1.Text	= "Chargement de la prévisualisation";
			}

			if(this.sprache == "en")
			{
				this.label1.Text	= "Loading preview";
			}

			if(this.sprache == "it")
			{
				this.label1.Text	= "Loading preview";
			}

			if(this.sprache == "be")
			{
				this.label1.Text	= "Loading preview";
			}

			this.label1.Show();
			// Update paints the label immediately, so the loading message is visible while the
			// bitmap is built on the UI thread.
			this.label1.Update();
			this.label1.Invalidate();

			ListViewItem item = this.vList.SelectedItems[0];
			System.Drawing.Size si = new System.Drawing.Size(this.imgPreview.Width,this.imgPreview.Height);
			// The bitmap is requested at the preview box's current size.
			t.DesiredSize = si;
			// The old bitmap is disposed before being replaced; a failed load leaves bmp null,
			// which selects the no-preview message below.
			if(this.bmp != null)
			{this.bmp.Dispose();}
			try
			{
				this.bmp = t.GetThumbNail((string)item.Tag);
			}
			catch
			{this.bmp = null;}

			if(this.bmp == null)
			{
				if(this.sprache == "de")
				{
					this.label1.Text	= "Dokument hat keine Vorschau";
				}

				if(this.sprache == "fr")
				{
					this.label1.Text	= "Le document n'a pas de prévisualisation";
				}

				if(this.sprache == "en")
				{
					this.label1.Text	= "No preview available.";
				}

				if(this.sprache == "it")
				{
					this.label1.Text	= "nessun template selezionato";
				}

				if(this.sprache == "be")
				{
					this.label1.Text	= "Geen preview beschikbaar";
				}

				this.label1.Show();
			}
			else
			{	
				this.label1.Hide();
			}

			// Invalidate queues the repaint that imgPreview_Paint uses to draw the new bmp or a
			// blank box.
			this.imgPreview.Update();
			this.imgPreview.Invalidate();
		}

		/// <summary>
		/// Appends one item per matching file and never clears the list, so callers that rebuild it
		/// must clear vList first.
		/// </summary>
		private void addVorlagen(string pfad)
		{
				DirSearcher ds=new DirSearcher(pfad);
				ds.Extensions=this.extFiles;
				ds.SearchFiles(false);

				foreach (FileInfo fi in ds.Files)
				{
					// Names starting with "~", e.g. "~$Brief.doc", are skipped.
					if(fi.Name.StartsWith("~"))
					{
					}
					else
					{
						ListViewItem li = new ListViewItem();
						li.Tag = fi.FullName;
						li.Text = fi.Name;
						this.vList.Items.Add(li);
					}
				}

		}

		private void imgPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Filling white first leaves a blank box when nothing is selected or bmp is null.
			Brush b = new SolidBrush(Color.FromArgb(255,255,255));
			e.Graphics.FillRectangle(b,0,0,this.imgPreview.Width,this.imgPreview.Height);
			b.Dispose();

			if(this.vList.SelectedItems.Count == 0)
			{
				this.label1.Text = "";
				return;
			}

			try
			{
				if(this.bmp != null)
				{
					// Scales the bitmap to the full box size; drawing exceptions are caught, so a
					// bad bitmap leaves the white box.
					e.Graphics.DrawImage(this.bmp,0,0,this.imgPreview.Width,this.imgPreview.Height);
				}
			}
			catch
			{}

		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
		}

		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
		}

		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.doDrag = true;
			// Screen position = offset inside the control plus the form's location.
			this.aktX = e.X+this.Left;
			this.aktY = e.Y+this.Top;
			this.oldX = this.aktX;
			this.oldY = this.aktY;
		}

		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.doDrag = false;
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.oldX = this.aktX;
			this.oldY = this.aktY;

			this.aktX = e.X+this.Left;
			this.aktY = e.Y+this.Top;

			if(this.doDrag)
			{
				// Delta from the previous position, e.g. old X 100 and new X 110 gives dx -10, so
				// Left grows by 10 and the form follows the mouse.
				int dx = this.oldX-this.aktX;
				int dy = this.oldY-this.aktY;

				if(dx == 0 && dy == 0)
				{return ;}

				this.Left -=dx;
				this.Top -=dy;

				this.oldX = this.aktX;
				this.oldY = this.aktY;
			}
		}

		/// <summary>
		/// Switches the list between the details view and the large-icon view.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			if(this.vList.View == View.Details)
			{
				this.vList.View = View.LargeIcon;
			}
			else
			{
				this.vList.View = View.Details;
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			searchBox sb = new searchBox();
			sb.ShowDialog(this);
		}

		private void vList_DoubleClick(object sender, System.EventArgs e)
		{
			if(this.vList.SelectedItems.Count == 0)
			{return;}

			// Tag holds the full path set in addVorlagen.
			string fName = this.vList.SelectedItems[0].Tag.ToString();

			if(fName == "")
			{return;}

			// On failure, e.g. no associated program, falls back to the shell "openas" dialog; if
			// that fails too, the form stays open.
			try
			{Process.Start(fName);} // Dokument öffnen
			catch
			{
				ShellExecuteInfo info = new ShellExecuteInfo();
				info.Size = Marshal.SizeOf(info);
				info.Verb = "openas";
				info.File = fName;
				info.Show = Form1.SW_NORMAL;
				if (!ShellExecuteEx(ref info))
				{return;}

				this.Close();
			}
			// Closing after a successful open fires Form1_Closing, which saves the configuration.
			this.Close();
		}

		
		/// <summary>
		/// Reads the saved folders and patterns from the program's key under the current user.
		/// </summary>
		private void loadConfig()
		{
			string registryPath2 = @"Software\evlaro\vorlagenManager";
			Microsoft.Win32.RegistryKey localKey2 = null;

			registryPath2 = @"Software\evlaro\vorlagenManager";

			try
			{
				localKey2 = Registry.CurrentUser.OpenSubKey(@"Software\evlaro");
			}
			catch
			{
			}

			try
			{
				// Creates the program's subkey if it is missing, so the read below and
				// saveConfig's writable open find it.
				Registry.CurrentUser.CreateSubKey(registryPath2);
			}
			catch
			{
			}

			localKey2 = Registry.CurrentUser.OpenSubKey(registryPath2);

			// Laden der Vorlagenpfade aus der Registry
			for(int i=0;i<10;i++)
			{
				if(localKey2.GetValue("pfad"+i.ToString(),null) != null)
				{
					string tmpStr = (string)localKey2.GetValue("pfad"+i.ToString(),null);
					if(tmpStr != null)
					{
						if(tmpStr.Trim()!="")
						{
							bool isInVPfade = false;

							foreach(string t in vorlagenPfade)
							{
								// Case-insensitive and ignoring leading and trailing backslashes:
								// "C:\Vorlagen\" matches "c:\vorlagen".
								if(t.ToLower().Trim('\\')==tmpStr.ToLower().Trim('\\'))
								{
									isInVPfade = true;
								}
							}

							if(!isInVPfade)
							{vorlagenPfade.Add(tmpStr);}
						}
					}
				}
			}

			// Used when no saved pattern list exists.
			extFiles = (string)localKey2.GetValue("extFiles","*.xls;*.xlt;*.doc;*.dot;*.pdf;*.sxw;*.stw;*.sdw" +
				";*.vor;*.odt;*.ott;*.sxc;*.stc");

			localKey2.Close();
		}

		private void saveConfig()
		{
			string registryPath2 = @"Software\evlaro\vorlagenManager";
			RegistryKey localKey2;

			localKey2 = Registry.CurrentUser.OpenSubKey(registryPath2,true);
			
			// Non-empty paths are written to consecutive slots from pfad0, so gaps in the list are
			// closed up.
			int z = 0;
			// Vorlagenpfad(e) hinzufügen
			foreach(string vpath in vorlagenPfade)
			{
				if(vpath.Trim() == "")
				{continue;}
				localKey2.SetValue("pfad"+z.ToString(),vpath);
				z++;
			}
			
			// Blanks the remaining slots up to pfad9, e.g. three paths set pfad0 to pfad2 and
			// clear pfad3 to pfad9, which removes entries left over from a longer list.
			for(;z<10;z++)
			{localKey2.SetValue("pfad"+z.ToString(),"");}

			localKey2.SetValue("extFiles",this.extFiles);

			localKey2.Close();

		}

		/// <summary>
		/// Runs on every close, including the automatic close of a second instance.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.saveConfig();
		}

		private void folderBrowser_HelpRequest(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Enabled by the designer with a 10 ms interval, so it ticks from startup; it closes the
		/// form only when abortStart is set.
		/// </summary>
		private void waitTimer_Tick(object sender, System.EventArgs e)
		{
			if(this.abortStart)
			{this.Close();}
		}

		/// <summary>
		/// A one-shot tick: re-enables the list and then switches itself off.
		/// </summary>
		private void oleTimer_Tick(object sender, System.EventArgs e)
		{
			this.vList.Enabled = true;
			this.oleTimer.Enabled = false;
		}

		private void btnDirSetup_Click(object sender, System.EventArgs e)
		{
			dirSetup d = new dirSetup(this.sprache);
			// Copies the main form's colors so the dialog uses the same branding scheme.
			d.BackColor = this.BackColor;
			d.button1.BackColor = this.btnUse.BackColor;
			d.btnAddDir.BackColor = this.btnUse.BackColor;
			d.btnAddExt.BackColor = this.btnUse.BackColor;
			d.btnCancel.BackColor = this.btnUse.BackColor;
			d.btnDelExt.BackColor = this.btnUse.BackColor;
			d.btnDelDir.BackColor = this.btnUse.BackColor;
			d.btnStandard.BackColor = this.btnUse.BackColor;

			d.button1.ForeColor = this.btnUse.ForeColor;
			d.btnAddDir.ForeColor = this.btnUse.ForeColor;
			d.btnAddExt.ForeColor = this.btnUse.ForeColor;
			d.btnCancel.ForeColor = this.btnUse.ForeColor;
			d.btnDelExt.ForeColor = this.btnUse.ForeColor;
			d.btnDelDir.ForeColor = this.btnUse.ForeColor;
			d.btnStandard.ForeColor = this.btnUse.ForeColor;

			foreach(string s in vorlagenPfade)
			{
				d.listBox1.Items.Add(s);
			}

			string eexts = this.extFiles;

			// The pattern string is split at each ";" so that each pattern is one list entry.
			foreach(string exts in eexts.Split(';'))
			{
				d.listBox2.Items.Add(exts);
			}

			// Cancelling keeps the folders, patterns and list unchanged.
			if(d.ShowDialog() != DialogResult.OK)
			{d.Dispose(); return ;}

			// Rebuilds the pattern string in list order, e.g. "*.doc" and "*.pdf" give
			// "*.doc;*.pdf".
			this.extFiles = "";
			// Dateitypen aktualisieren
			foreach(string f in d.listBox2.Items)
			{
				if(this.extFiles != "")
				{this.extFiles += ";";}

				this.extFiles += f;
			}

			this.vorlagenPfade.Clear();
			// Cleared because addVorlagen only appends; the rescan below uses the new extFiles.
			this.vList.Items.Clear();
			//Vorlagenordner aktualisieren
			foreach(string p in d.listBox1.Items)
			{
				this.vorlagenPfade.Add(p);
				try
				{
					this.addVorlagen(p);
				}
				catch
				{}
			}		

			// Saves right away, not only on close.
			this.saveConfig();
			d.Dispose();
		}

		/// <summary>
		/// Clears the preview when the click leaves nothing selected.
		/// </summary>
		private void vList_Click(object sender, System.EventArgs e)
		{
			if(this.vList.SelectedItems.Count == 0)
			{
				this.thumb	= null;
				// delete preview on empty slots!
				this.bmp = null;
				this.imgPreview.Update();
				this.imgPreview.Invalidate();
				this.label1.Text = "";
			}
		}

		private void vList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Runs the same empty-selection check after any mouse release in the list.
			this.vList_Click(null,null);
		}
	}
}
