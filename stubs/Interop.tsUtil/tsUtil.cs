// Stands in for the tsUtil COM library (Archive, Filenames), which can't be had off Windows.
// It holds only the members that prtxzip calls and writes real zips with System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Interop.tsUtil
{
	/// <summary>
	/// The paths of the files to zip.
	/// </summary>
	public class Filenames
	{
		internal List<string> arrPaths = new List<string>();

		public void Add(string strPath)
		{
			arrPaths.Add(strPath);
		}
	}

	/// <summary>
	/// One zip file, written from New until Close. Files are added under their bare names.
	/// </summary>
	public class Archive
	{
		private string strArchivePath = "";
		private ZipArchive objZip;

		public void New(string strPath)
		{
			//Start a new zip file at that path
			strArchivePath = Path.GetFullPath(strPath);
			objZip = ZipFile.Open(strArchivePath, ZipArchiveMode.Create);
		}

		public void PreValidateAdd(Filenames objFiles)
		{
			//Every file must exist and must not be the archive being written
			foreach (string strFile in objFiles.arrPaths)
			{
				if (File.Exists(strFile) == false)
					throw new FileNotFoundException(@"Could not find file: " + strFile);
				if (Path.GetFullPath(strFile) == strArchivePath)
					throw new ArgumentException(@"Cannot add the archive to itself: " + strFile);
			}
		}

		public void Add(Filenames objFiles)
		{
			//tsUtil zips one folder, so each file goes in under its bare name
			foreach (string strFile in objFiles.arrPaths)
				objZip.CreateEntryFromFile(strFile, Path.GetFileName(strFile));
		}

		public void Close()
		{
			//Finish the zip and free the file
			objZip.Dispose();
		}
	}
}
