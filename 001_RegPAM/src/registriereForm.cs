/*
 * Shows a small waiting window that, when its timer fires, asks the parent form to fetch a serial
 * from the registration URL and stores the decoded result in the parent's serial field. The parent
 * supplies the URLs, reseller, language, error strings and the sendData call, and reads the result
 * back from its serial field. A reply listed in responseCodes is shown as an error from the
 * parent's table, and a 56-character reply is decoded as the serial. If neither arrives, the
 * window grows to reveal a button that opens the registration page in the browser.
 */
using System;
 using System.Drawing;
 using System.Collections;
 using System.ComponentModel;
 using System.Windows.Forms;
 
 namespace RegPAM
 {
	/// <summary>
	/// Zusammenfassung für registriereForm.
	/// </summary>
 public class registriereForm : System.Windows.Forms.Form
 {
  /// <summary>
  /// Erforderliche Designervariable.
  /// </summary>
  public System.Windows.Forms.Label rf_lbStatus;
  public System.Windows.Forms.Timer doIt;
  private System.ComponentModel.IContainer components;
  private Form1 parentForm;
  public string response;

	public registriereForm(Form1 _parentForm)
	{
   //
   // Erforderlich für Windows Form-Designer-Unterstützung
   //
   InitializeComponent();

   tryCnt=0;
   maxTries=10;
   this.parentForm = _parentForm;

   // Replies that count as error codes. Each one is also an index into the parent's errStr table,
   // from 0 to 16.
   this.responseCodes = new ArrayList();
   this.responseCodes.Add("1");
   this.responseCodes.Add("2");
   this.responseCodes.Add("3");
   this.responseCodes.Add("4");
   this.responseCodes.Add("5");
   this.responseCodes.Add("6");
   this.responseCodes.Add("7");
   this.responseCodes.Add("8");
   this.responseCodes.Add("9");
   this.responseCodes.Add("10");
   this.responseCodes.Add("11");
   this.responseCodes.Add("12");
   this.responseCodes.Add("13");
   this.responseCodes.Add("14");
   this.responseCodes.Add("15");
   this.responseCodes.Add("16");
   this.responseCodes.Add("0");

    //Values changed en/fr
    if (_parentForm.reseller == "webpost_fr") {
        
        // For this reseller the label, title and button all switch to French. A parent language of
        // fr on its own changes only the button.
        this.rf_lbStatus.Text = "Veuillez patienter";
        this.Text = "Enregistrement en cours";
        this.btnExternUrl.Text = "Ouvrir la page d’enregistrement dans votre navigateur";
    }

    
    if(_parentForm.sprache=="fr")
        this.btnExternUrl.Text="Ouvrir la page d’enregistrement dans votre navigateur";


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

  #region Vom Windows Form-Designer generierter Code
  /// <summary>
  /// Erforderliche Methode für die Designerunterstützung.
  /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
  /// </summary>
  private void InitializeComponent()
  {
   this.components = new System.ComponentModel.Container();
   this.rf_lbStatus = new System.Windows.Forms.Label();
   this.doIt = new System.Windows.Forms.Timer(this.components);
   this.btnExternUrl = new System.Windows.Forms.Button();
   this.SuspendLayout();
   // 
   // rf_lbStatus
   // 
   this.rf_lbStatus.Location = new System.Drawing.Point(8, 8);
   this.rf_lbStatus.Name = "rf_lbStatus";
   this.rf_lbStatus.Size = new System.Drawing.Size(296, 80);
   this.rf_lbStatus.TabIndex = 0;
   this.rf_lbStatus.Text = "Bitte warten.";
   this.rf_lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
   // 
   // doIt
   // 
   this.doIt.Interval = 2000;
   this.doIt.Tick += new System.EventHandler(this.doIt_Tick);
   // 
   // btnExternUrl
   // 
   this.btnExternUrl.Location = new System.Drawing.Point(8, 96);
   this.btnExternUrl.Name = "btnExternUrl";
   this.btnExternUrl.Size = new System.Drawing.Size(288, 23);
   this.btnExternUrl.TabIndex = 1;
   this.btnExternUrl.Text = "Registrierungseite im Browser öffnen";

   this.btnExternUrl.Click += new System.EventHandler(this.button1_Click);
   // 
   // registriereForm
   // 
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.ClientSize = new System.Drawing.Size(306, 88);
   this.ControlBox = false;
   this.Controls.Add(this.btnExternUrl);

   this.Controls.Add(this.rf_lbStatus);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
   this.Name = "registriereForm";
   this.ShowInTaskbar = false;
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "Registriere...";
   this.ResumeLayout(false);

  }
  #endregion
  int tryCnt;
  int maxTries;
  private ArrayList responseCodes;

  private void doIt_Tick(object sender, System.EventArgs e)
  {
   tryCnt=0;
   // Disabling the timer first means this tick runs the request loop once.
   doIt.Enabled=false;
   bool askAgain = false;
   string lastErr="";
   // Only an exception reaches continue and starts another try. Any reply that comes back falls to
   // the break at the end, so all 10 attempts happen only when every call throws. Each attempt
   // first sleeps 2 seconds on the UI thread.
   for(; tryCnt < this.maxTries; tryCnt++)
   {     
    askAgain=false;
    System.Threading.Thread.Sleep(2000);
    try
    {
     // Cleared before each request, so the parent sees an empty serial unless a 56-character reply
     // is decoded.
     this.parentForm.serial="";
     response = this.parentForm.sendData(this.parentForm.regUrl, this.parentForm.reseller);
     if(this.responseCodes.Contains(response))
     {
      doError(response, "");
      Close();
      
      askAgain=false;
      break;   
     }
     if(response.Length==56)
     {
      this.parentForm.serial = umwandelSerial(response);
      Close();
      askAgain=false;
      break;
     }
     lastErr=response;
     askAgain=true;
    }
    catch(Exception ex)
    {
     lastErr=ex.Message;
     askAgain=true;
     continue;
    }
    break;
   }
   if(askAgain)
   {
    // A height of 96+56 = 152 uncovers the browser button at y=96, which the 88-pixel client area
    // hides.
    this.Height = 96+56;
    doError("0", lastErr);
   }
  }

  private void doError(string errCode, string message)
  {
   // Code 0 shows the generic text in the label and leaves the window open. The raw message
   // appears only when C:\debug.inf exists. Any other code pops up a message box instead.
   if(errCode.Equals("0"))
   {
    this.rf_lbStatus.Text = (string)this.parentForm.errStr[System.Convert.ToInt16(errCode)];
    if(System.IO.File.Exists("C:\\debug.inf"))
    {
     MessageBox.Show(message);
    }
   }
   else
   {
    MessageBox.Show((string)this.parentForm.errStr[System.Convert.ToInt16(errCode)]);
   }
  }

  public string umwandelSerial(string serial)
  {
   string convSerial="";
   string sn="";
   // Reads the reply as hex pairs, each pair becoming one character. So 56 hex digits give a
   // 28-character Base64 string, which decodes to at most 21 bytes.
   for(int i=0; i<serial.Length; i+=2)
   {
    short a = System.Convert.ToInt16(serial.Substring(i,2),16);
    convSerial+= System.Convert.ToChar(a);
   }
   foreach(byte myByte in System.Convert.FromBase64String(convSerial))
   {
    sn+=System.Convert.ToChar(myByte);
   }
   // The decoded text needs at least four dash-separated parts. They come back in the order 0, 3,
   // 1, 2, so A-B-C-D becomes A-D-B-C.
   string[] snArray = sn.Split('-');
   return snArray[0] + "-" + snArray[3] + "-" + snArray[1] + "-" + snArray[2];
  }

  public System.Windows.Forms.Button btnExternUrl;

  private void button1_Click(object sender, System.EventArgs e)
  {
   // Falls back to the manual registration page and leaves the parent's serial empty.
   System.Diagnostics.Process.Start(this.parentForm.normalRegUrl);
   this.parentForm.serial="";
      
   this.Close();
  }
 }

}
