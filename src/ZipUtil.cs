/*
 * Password-protected zip helpers for UpdaterManager.Install, on DotNetZip.
 */
using System;
using System.IO;
using Ionic.Zip;

public static class ZipUtil
{
	// True when the password opens the archive's first file.
	public static bool CheckPass(string zipPath, string pass)
	{
		using (ZipFile zip = ZipFile.Read(zipPath))
		{
			foreach (ZipEntry entry in zip)
			{
				if (entry.IsDirectory)
					continue;
				try
				{
					// The entry is fully decompressed into Stream.Null just to test the password;
					// exceptions other than BadPasswordException, such as from a damaged archive,
					// reach the caller.
					entry.ExtractWithPassword(Stream.Null, pass);
					return true;
				}
				catch (BadPasswordException)
				{
					return false;
				}
			}
		}
		// Reached when no entry is a file, so an empty or folders-only archive passes with any
		// password.
		return true;
	}

	public static void UnzipWithPass(string zipPath, string destination, string pass, EventHandler<ExtractProgressEventArgs> progress)
	{
		using (ZipFile zip = ZipFile.Read(zipPath))
		{
			zip.Password = pass;
			zip.ExtractProgress += progress;
			zip.ExtractAll(destination, ExtractExistingFileAction.OverwriteSilently);
		}
	}
}
