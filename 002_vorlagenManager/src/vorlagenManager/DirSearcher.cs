/*
 * Collects FileInfo entries that match semicolon-separated wildcard patterns in SourceDirectory,
 * optionally recursing into subdirectories. SearchFiles clears Files, then FindFiles or the
 * recursive FindAllFiles appends matches, and any exception quietly ends the scan of that
 * directory.
 */
using System;
using System.IO;
using System.Collections;


namespace vorlagenManager {
	public class DirSearcher {
		private string fSourceDirectory = string.Empty;
		private string fExtensions = string.Empty;

		public ArrayList Files = new ArrayList();

		public string SourceDirectory {
			get { return fSourceDirectory; }
			set {fSourceDirectory = value; }
		}
		public string Extensions {
			// An empty value falls back to "*.*", so every file matches.
			get { if (fExtensions == string.Empty)
					fExtensions = "*.*";
				return fExtensions; }
			set {fExtensions = value; }
		}

		public DirSearcher() {
		}
		public DirSearcher(string sourceDir) {
			SourceDirectory = sourceDir;
		}

		private void FindFiles(DirectoryInfo baseDir) {
			try {
				// Add files
				string[] exts = Extensions.Split(';');
				foreach(string ext in exts) {
					// Each pattern is searched separately, so with "*.txt;*.*" a text file is
					// added twice.
					foreach(FileInfo fi in baseDir.GetFiles(ext)) {
						Files.Add(fi);
					}
				}
			} catch {// We don't want to bother processing errors
			}
		}
		private void FindAllFiles(DirectoryInfo baseDir) {
			try {
				FindFiles(baseDir);
				// Subdirectories are scanned depth-first, after the current directory's own files.
				foreach(DirectoryInfo di in baseDir.GetDirectories()) {
					FindAllFiles(di);
				}
			} catch {// We don't want to bother processing errors
			}
		}
		public void SearchFiles(bool searchSubDirectories) {
			Files.Clear();
			DirectoryInfo baseDir = new DirectoryInfo(SourceDirectory);
			if(searchSubDirectories) {
				FindAllFiles(baseDir);
			} else {
				FindFiles(baseDir);
			}
		}


	}
}
