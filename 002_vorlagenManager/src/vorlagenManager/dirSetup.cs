/*
 * A fixed-size dialog in which the user edits two in-memory lists: template folders in listBox1
 * and file patterns such as *.doc in listBox2. The constructor relabels the controls for the
 * language codes fr, en, be and it, and any other code keeps the German texts from
 * InitializeComponent. The dialog loads and stores nothing itself. The code that opens it reaches
 * the public list boxes and buttons directly. button1 closes it with OK and btnCancel closes it
 * with Cancel through their DialogResult values.
 */
using System.Windows.Forms;

namespace vorlagenManager
{
	/// <summary>
	/// Dialog zum Verwalten der Vorlagenordner und Dateitypen, den Form1 über
	/// "Vorlagenordner verwalten" öffnet.
	/// </summary>
	public class dirSetup : System.Windows.Forms.Form
	{
		// Standardliste der Dateitypen, wie in Form1.loadConfig
		private const string standardExt = "*.xls;*.xlt;*.doc;*.dot;*.pdf;*.sxw;*.stw;*.sdw" +
			";*.vor;*.odt;*.ott;*.sxc;*.stc";

		/// <summary>
		/// Public so that the opening code can fill and read the folder list; each entry is a path
		/// string.
		/// </summary>
		public System.Windows.Forms.ListBox listBox1;
		/// <summary>
		/// File patterns, one per entry; btnStandard_Click refills it from standardExt.
		/// </summary>
		public System.Windows.Forms.ListBox listBox2;
		/// <summary>
		/// Has no Click handler; its DialogResult.OK closes the modal dialog with that result.
		/// </summary>
		public System.Windows.Forms.Button button1;
		/// <summary>
		/// Also the form's CancelButton, so Escape closes the dialog with DialogResult.Cancel as
		/// well.
		/// </summary>
		public System.Windows.Forms.Button btnCancel;
		public System.Windows.Forms.Button btnAddDir;
		public System.Windows.Forms.Button btnDelDir;
		public System.Windows.Forms.Button btnAddExt;
		public System.Windows.Forms.Button btnDelExt;
		public System.Windows.Forms.Button btnStandard;
		private System.Windows.Forms.Label lbDirs;
		private System.Windows.Forms.Label lbExts;
		/// <summary>
		/// Entry field for a new pattern; btnAddExt_Click reads it trimmed and empties it after
		/// adding.
		/// </summary>
		private System.Windows.Forms.TextBox txtExt;
		/// <summary>
		/// One instance serves every press of btnAddDir, so its Description also needs relabelling
		/// in the constructor.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog folderBrowser;

		/// <summary>
		/// The comparisons are exact and case-sensitive, so "FR" or "" keep the German texts.
		/// </summary>
		public dirSetup(string sprache)
		{
			// Must run before the relabelling below, because the controls are only created here
			// and would still be null.
			InitializeComponent();

			if(sprache == "fr")
			{
				// Konfiguration für französische Oberfläche
				this.Text = "Gérer les répertoires de modèles";
				this.lbDirs.Text = "Répertoires de modèles :";
				this.lbExts.Text = "Types de fichiers :";
				this.btnAddDir.Text = "Ajouter un répertoire";
				this.btnDelDir.Text = "Supprimer le répertoire";
				this.btnAddExt.Text = "Ajouter le type";
				this.btnDelExt.Text = "Supprimer le type";
				this.btnStandard.Text = "Types standard";
				this.btnCancel.Text = "Annuler";
				this.folderBrowser.Description = "Sélectionnez s.v.p. un dossier de modèles.";
			}

			if(sprache == "en")
			{
				// Konfiguration für englische Oberfläche
				this.Text = "Manage template directories";
				this.lbDirs.Text = "Template directories:";
				this.lbExts.Text = "File types:";
				this.btnAddDir.Text = "Add directory";
				this.btnDelDir.Text = "Remove directory";
				this.btnAddExt.Text = "Add type";
				this.btnDelExt.Text = "Remove type";
				this.btnStandard.Text = "Standard types";
				this.btnCancel.Text = "Cancel";
				this.folderBrowser.Description = "Select folder";
			}

			if(sprache == "be")
			{
				// Konfiguration für flämische Oberfläche
				this.Text = "Beheer de mappen van de templates";
				this.lbDirs.Text = "Mappen van de templates:";
				this.lbExts.Text = "Bestandstypes:";
				this.btnAddDir.Text = "Map toevoegen";
				this.btnDelDir.Text = "Map verwijderen";
				this.btnAddExt.Text = "Type toevoegen";
				this.btnDelExt.Text = "Type verwijderen";
				this.btnStandard.Text = "Standaardtypes";
				this.btnCancel.Text = "Annuleren";
				this.folderBrowser.Description = "Selecteer een map met templates.";
			}

			if(sprache == "it")
			{
				// Konfiguration für italienische Oberfläche
				this.Text = "Gestisci le directories dei template";
				this.lbDirs.Text = "Directories dei template:";
				this.lbExts.Text = "Tipi di file:";
				this.btnAddDir.Text = "Aggiungi directory";
				this.btnDelDir.Text = "Rimuovi directory";
				this.btnAddExt.Text = "Aggiungi tipo";
				this.btnDelExt.Text = "Rimuovi tipo";
				this.btnStandard.Text = "Tipi standard";
				this.btnCancel.Text = "Annulla";
				this.folderBrowser.Description = "Seleziona una directory dei template.";
			}
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung -
		/// der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbDirs = new System.Windows.Forms.Label();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.btnAddDir = new System.Windows.Forms.Button();
			this.btnDelDir = new System.Windows.Forms.Button();
			this.lbExts = new System.Windows.Forms.Label();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.txtExt = new System.Windows.Forms.TextBox();
			this.btnAddExt = new System.Windows.Forms.Button();
			this.btnDelExt = new System.Windows.Forms.Button();
			this.btnStandard = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// lbDirs
			// 
			this.lbDirs.Location = new System.Drawing.Point(8, 8);
			this.lbDirs.Name = "lbDirs";
			this.lbDirs.Size = new System.Drawing.Size(296, 16);
			this.lbDirs.Text = "Vorlagenordner:";
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(8, 24);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(296, 108);
			this.listBox1.TabIndex = 0;
			// 
			// btnAddDir
			// 
			this.btnAddDir.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnAddDir.Location = new System.Drawing.Point(312, 24);
			this.btnAddDir.Name = "btnAddDir";
			this.btnAddDir.Size = new System.Drawing.Size(136, 24);
			this.btnAddDir.TabIndex = 1;
			this.btnAddDir.Text = "Ordner hinzufügen";
			this.btnAddDir.Click += new System.EventHandler(this.btnAddDir_Click);
			// 
			// btnDelDir
			// 
			this.btnDelDir.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnDelDir.Location = new System.Drawing.Point(312, 56);
			this.btnDelDir.Name = "btnDelDir";
			this.btnDelDir.Size = new System.Drawing.Size(136, 24);
			this.btnDelDir.TabIndex = 2;
			this.btnDelDir.Text = "Ordner entfernen";
			this.btnDelDir.Click += new System.EventHandler(this.btnDelDir_Click);
			// 
			// lbExts
			// 
			this.lbExts.Location = new System.Drawing.Point(8, 144);
			this.lbExts.Name = "lbExts";
			this.lbExts.Size = new System.Drawing.Size(296, 16);
			this.lbExts.Text = "Dateitypen:";
			// 
			// listBox2
			// 
			this.listBox2.Location = new System.Drawing.Point(8, 160);
			this.listBox2.Name = "listBox2";
			this.listBox2.Size = new System.Drawing.Size(296, 134);
			this.listBox2.TabIndex = 3;
			// 
			// txtExt
			// 
			this.txtExt.Location = new System.Drawing.Point(312, 160);
			this.txtExt.Name = "txtExt";
			this.txtExt.Size = new System.Drawing.Size(136, 20);
			this.txtExt.TabIndex = 4;
			// 
			// btnAddExt
			// 
			this.btnAddExt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnAddExt.Location = new System.Drawing.Point(312, 186);
			this.btnAddExt.Name = "btnAddExt";
			this.btnAddExt.Size = new System.Drawing.Size(136, 24);
			this.btnAddExt.TabIndex = 5;
			this.btnAddExt.Text = "Typ hinzufügen";
			this.btnAddExt.Click += new System.EventHandler(this.btnAddExt_Click);
			// 
			// btnDelExt
			// 
			this.btnDelExt.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnDelExt.Location = new System.Drawing.Point(312, 218);
			this.btnDelExt.Name = "btnDelExt";
			this.btnDelExt.Size = new System.Drawing.Size(136, 24);
			this.btnDelExt.TabIndex = 6;
			this.btnDelExt.Text = "Typ entfernen";
			this.btnDelExt.Click += new System.EventHandler(this.btnDelExt_Click);
			// 
			// btnStandard
			// 
			this.btnStandard.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnStandard.Location = new System.Drawing.Point(312, 250);
			this.btnStandard.Name = "btnStandard";
			this.btnStandard.Size = new System.Drawing.Size(136, 24);
			this.btnStandard.TabIndex = 7;
			this.btnStandard.Text = "Standardtypen";
			this.btnStandard.Click += new System.EventHandler(this.btnStandard_Click);
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Location = new System.Drawing.Point(264, 304);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(88, 24);
			this.button1.TabIndex = 8;
			this.button1.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(360, 304);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "Abbrechen";
			// 
			// folderBrowser
			// 
			this.folderBrowser.Description = "Bitte wählen Sie einen Vorlagenordner aus.";
			// 
			// dirSetup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(456, 336);
			this.Controls.Add(this.lbDirs);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.btnAddDir);
			this.Controls.Add(this.btnDelDir);
			this.Controls.Add(this.lbExts);
			this.Controls.Add(this.listBox2);
			this.Controls.Add(this.txtExt);
			this.Controls.Add(this.btnAddExt);
			this.Controls.Add(this.btnDelExt);
			this.Controls.Add(this.btnStandard);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dirSetup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Vorlagenordner verwalten";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Cancelling the folder dialog adds nothing; a chosen path is added without checking
		/// whether the list already holds it.
		/// </summary>
		private void btnAddDir_Click(object sender, System.EventArgs e)
		{
			if(folderBrowser.ShowDialog() == DialogResult.OK)
			{
				this.listBox1.Items.Add(folderBrowser.SelectedPath);
			}
		}

		private void btnDelDir_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, so the button then does nothing
			// instead of reaching RemoveAt.
			if(this.listBox1.SelectedIndex >= 0)
			{
				this.listBox1.Items.RemoveAt(this.listBox1.SelectedIndex);
			}
		}

		private void btnAddExt_Click(object sender, System.EventArgs e)
		{
			// Ein leeres Feld fügt nichts hinzu
			if(this.txtExt.Text.Trim() == "")
			{return;}

			// Only surrounding spaces are removed and the form of the pattern is not checked: "
			// *.rtf " is stored as "*.rtf".
			this.listBox2.Items.Add(this.txtExt.Text.Trim());
			this.txtExt.Text = "";
		}

		private void btnDelExt_Click(object sender, System.EventArgs e)
		{
			if(this.listBox2.SelectedIndex >= 0)
			{
				this.listBox2.Items.RemoveAt(this.listBox2.SelectedIndex);
			}
		}

		private void btnStandard_Click(object sender, System.EventArgs e)
		{
			// Standardliste der Dateitypen wiederherstellen
			this.listBox2.Items.Clear();
			// Clear has already dropped every entry, including the user's own; splitting the
			// constant at ';' gives its 13 patterns in the listed order.
			foreach(string ext in standardExt.Split(';'))
			{
				this.listBox2.Items.Add(ext);
			}
		}
	}
}
