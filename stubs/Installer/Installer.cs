// Stand-in for the step of the product's installer that writes the values which vorlagenManager
// reads: language and branding under HKLM\Software\evlaro. Start: Installer.exe <language> <branding>
using Microsoft.Win32;

namespace Installer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\evlaro");
			key.SetValue("language", args[0]);
			key.SetValue("branding", args[1]);
			key.Close();
		}
	}
}
