/*
 * Copies a directory's files into a destination, which is created if needed, and when copySubDirs
 * is set it recurses into each subdirectory under the same name. A missing source throws
 * DirectoryNotFoundException. CopyTo runs with overwrite off, so a file that already exists at the
 * destination throws and stops the copy partway through.
 */
using System;
using System.IO;
using System.Collections.Generic;
public class DirectoryExtensions
{
    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        var dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists)
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);

        DirectoryInfo[] dirs = dir.GetDirectories();
        
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }
        
        FileInfo[] files = dir.GetFiles();
        foreach (var file in files)
        {
			string tempPath = Path.Combine(destDirName, file.Name);
			file.CopyTo(tempPath, false);
		}

		// If copying subdirectories, copy them and their contents to new location.
		if (copySubDirs)
		{
			foreach (var subdir in dirs)
			{
				string temppath = Path.Combine(destDirName, subdir.Name);
				DirectoryCopy(subdir.FullName, temppath, copySubDirs);
			}
		}
	}
}
