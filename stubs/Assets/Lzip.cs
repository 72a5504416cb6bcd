// Stand-in for lzip (the zip plugin the app unzips its books with), on System.IO.Compression:
// decompress_File extracts every entry of the archive into outPath.
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
	/// <summary>Extracts the archive (or FileBuffer, when given) into outPath, overwriting files.
	/// progress[0] counts the files written, proc[0] the bytes. Returns 1 on success, -1 when the
	/// archive cannot be opened, -2 when an entry cannot be written (or points outside outPath).</summary>
	public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] FileBuffer, int[] proc)
	{
		ZipArchive archive;
		try
		{
			Stream stream = (FileBuffer != null) ? new MemoryStream(FileBuffer) : (Stream)File.OpenRead(zipArchive);
			archive = new ZipArchive(stream, ZipArchiveMode.Read);
		}
		catch (Exception)
		{
			return -1;
		}
		using (archive)
		{
			try
			{
				string root = Path.GetFullPath(outPath);
				Directory.CreateDirectory(root);
				foreach (var entry in archive.Entries)
				{
					string path = Path.GetFullPath(Path.Combine(root, entry.FullName));
					if (!path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return -2;
					if (entry.FullName.EndsWith("/"))
					{
						Directory.CreateDirectory(path);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					entry.ExtractToFile(path, true);
					if (progress != null && progress.Length > 0) progress[0]++;
					if (proc != null && proc.Length > 0) proc[0] += (int)entry.Length;
				}
			}
			catch (Exception)
			{
				return -2;
			}
		}
		return 1;
	}
}
