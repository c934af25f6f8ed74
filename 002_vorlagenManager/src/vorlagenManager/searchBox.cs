namespace vorlagenManager
{
	/// <summary>
	/// Suchdialog, den Form1.button1_Click öffnet.
	/// </summary>
	public class searchBox : System.Windows.Forms.Form
	{
	}
}
