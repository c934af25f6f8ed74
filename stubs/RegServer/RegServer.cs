// Stand-in for the product's registration server (getIp.php and registerByClient.php on
// host-a.example, host-b.example and host-c.example), which RegPAM's sendData calls.
// That server hands out serials, so it is a licence server: this stand-in always refuses and never
// answers a serial. Start: RegServer.exe <port>; http_proxy=http://127.0.0.1:<port> sends RegPAM's
// requests here.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace RegServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://*:" + args[0] + "/");
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string path = context.Request.Url.AbsolutePath;
				string answer = "";
				if (path == "/getIp.php")
					answer = context.Request.RemoteEndPoint.Address.ToString();
				else if (path == "/registerByClient.php")
					answer = refusal(context.Request.QueryString);
				else
					context.Response.StatusCode = 404;
				byte[] data = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentLength64 = data.Length;
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
			}
		}

		// Antwortet mit einem der Fehlercodes des Dialogs, 0 wenn kein Feld beanstandet wird.
		static string refusal(NameValueCollection fields)
		{
			string username = fields["username"] ?? "";
			if (username == "")
				return "1";
			if (!Regex.IsMatch(username, "^[a-zA-Z0-9]+$"))
				return "2";
			if ((fields["email"] ?? "").IndexOf('@') < 0)
				return "14";
			if (fields["agbAkzeptiert"] != "einverstanden")
				return "15";
			return "0";
		}
	}
}
