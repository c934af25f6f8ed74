// Stand-in for vbAccelerator's ThumbnailCreator, a shell thumbnail component over the Windows Shell.
// It returns the thumbnail that OpenDocument and OpenOffice files carry (the zip entry
// Thumbnails/thumbnail.png), scaled to DesiredSize, and null for a file that carries none.
using System.Drawing;
using System.IO;
using System.IO.Compression;

namespace vbAccelerator.Components.Shell
{
	public class ThumbnailCreator
	{
		public Size DesiredSize;

		public Bitmap GetThumbNail(string file)
		{
			try
			{
				using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
				{
					ZipArchiveEntry entry = zip.GetEntry("Thumbnails/thumbnail.png");
					if (entry == null)
						return null;
					MemoryStream png = new MemoryStream();
					using (Stream stream = entry.Open())
						stream.CopyTo(png);
					using (Image image = Image.FromStream(png))
						return new Bitmap(image, DesiredSize);
				}
			}
			catch (InvalidDataException)
			{
				// keine Zip-Datei (.doc, .xls, .pdf ...)
				return null;
			}
		}
	}
}
