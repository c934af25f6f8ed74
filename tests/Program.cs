using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit.Runners;

namespace Tests
{
	// RegPAM liest Environment.GetCommandLineArgs(), und vorlagenManager erkennt jede weitere Form1
	// desselben Prozesses als zweite Instanz. Darum läuft jede Gruppe von Tests in einem eigenen Start
	// dieses Programms mit den Argumenten, die ihr Trait "Start" nennt (ohne Trait: "de evlaro"), und
	// mit eigener, leerer Registry (HOME für HKCU, MONO_REGISTRY_PATH für HKLM).
	public class Program
	{
		static int Main(string[] args)
		{
			string location = typeof(Program).Assembly.Location;
			if (Environment.GetEnvironmentVariable("TESTS_START") != null)
				return Run(location, string.Join(" ", args), null);

			SortedSet<string> starts = new SortedSet<string>();
			Run(location, null, starts);
			int failed = 0;
			foreach (string start in starts)
			{
				string home = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(home);
				ProcessStartInfo info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + location + "\" " + start);
				info.UseShellExecute = false;
				info.EnvironmentVariables["TESTS_START"] = "1";
				info.EnvironmentVariables["HOME"] = home;
				info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
				Console.WriteLine("== Tests.exe " + start);
				Process child = Process.Start(info);
				if (!child.WaitForExit(300000))
				{
					child.Kill();
					Console.WriteLine("FAILED: no end after 300 s");
				}
				if (child.ExitCode != 0)
					failed++;
				Directory.Delete(home, true);
			}
			Console.WriteLine(starts.Count + " starts, " + failed + " with failures");
			return failed;
		}

		// Führt die Tests des Starts aus; mit starts werden nur die Starts aller Tests gesammelt.
		static int Run(string location, string start, ISet<string> starts)
		{
			int passed = 0, failed = 0;
			ManualResetEvent done = new ManualResetEvent(false);
			AssemblyRunner runner = AssemblyRunner.WithoutAppDomain(location);
			runner.TestCaseFilter = test =>
			{
				List<string> values;
				string own = test.Traits.TryGetValue("Start", out values) ? values[0] : "de evlaro";
				if (starts != null)
					starts.Add(own);
				return own == start;
			};
			runner.OnTestPassed = test => { passed++; Console.WriteLine("passed " + test.TestDisplayName); };
			runner.OnTestFailed = test => { failed++; Console.WriteLine("FAILED " + test.TestDisplayName + ": " + test.ExceptionMessage + "\n" + test.ExceptionStackTrace); };
			runner.OnErrorMessage = error => { failed++; Console.WriteLine("ERROR " + error.ExceptionMessage); };
			runner.OnExecutionComplete = complete => done.Set();
			runner.Start(parallel: false, maxParallelThreads: 1);
			done.WaitOne();
			if (starts == null)
				Console.WriteLine(passed + " passed, " + failed + " failed");
			return failed;
		}
	}
}
