using System;
using System.IO;
using Interop.tsUtil;

namespace prtxzip
{
	class ZipTaxes
	{
		/// <summary>
		/// Archive and Filenames are COM objects from tsUtil, and the main thread is marked
		/// single-threaded apartment for them.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{		

			//Create a ZipTaxes object
			ZipTaxes zip = new ZipTaxes();

			// Any exception from parsing, file lookup or tsUtil ends up here. It prints the
			// message, followed by the usage text, and exits with code 1.
			try
			{
				//Get the output zip file.
				string strOutputFile = zip.GetOutputPath(args);

				//Get the input folder
				string strInputFolder = zip.GetInputFolder(args);

				//Add the files
				zip.AddFilesToArchive(strInputFolder,strOutputFile);

				//Hoorah!
				Console.WriteLine(@"Files were successfully archived to " + strOutputFile);
			}
			catch(Exception e)
			{
				//If something broke, display the error and display the help
				Console.WriteLine(@"PRTXZIP encountered a failure: " + e.Message);
				zip.DisplayHelp();
				//Let calling scripts see the failure
				Environment.ExitCode = 1;
			}
		}

		private string GetOutputPath(string[] args)
		{
			//Initialize local vars
			string strOutputFile = "";

			//Loop through the arguments provided
			foreach (string strArg in args)
			{
				//Only recognize the non-dash'd argument
				if (IsBogusArg(strArg) == false)
				{
					// The first non-dash argument is always the output zip, whatever order the
					// options come in.
					strOutputFile = strArg;
					// Stop at the first match so the input folder argument is never mistaken for
					// the output.
					break;
				}
			}

			//Time for validations
			if(strOutputFile.Length > 0)
			{
				//We have recognized an output file
				string strOutputPath = Path.GetDirectoryName(strOutputFile);

				//Create the parent directory if it doesn't exist
				if ((strOutputPath.Length > 0) && (Directory.Exists(strOutputPath) == false))
					Directory.CreateDirectory(strOutputPath);
			}
			else
			{
				//Gotta have an output target!
				throw new ArgumentException("No output file was specified");
			}

			//Get the full path (wildcards are ok)
			return Path.GetFullPath(strOutputFile);
		}

		private string GetInputFolder(string[] args)
		{
			//Initialize local vars
			string strInputPath = "";
			// The first non-dash argument is skipped as the output target. The loop does not stop,
			// so the last remaining non-dash argument wins: "out.zip a b" gives an input of "b".
			bool bFoundOutputTarget = false;

			//do the loop
			foreach(string strArg in args)
			{
				//Just get the non-dash'd strings
				if (IsBogusArg(strArg) == false)
				{
					//if we haven't found the output target go ahead and get it.
					if (bFoundOutputTarget == false)
						bFoundOutputTarget = true;
					else
						strInputPath = strArg;
				}
			}

			//Validate that the path given is valid
			string strInputFolder = "";
			// "C:\In\*.txt" splits into the folder "C:\In" and the spec "*.txt". A trailing
			// backslash, or a bare folder such as "C:\In", leaves an empty spec, which later
			// means every file in the folder.
			if(strInputPath.Length > 0)
			{
				//A folder given without a trailing separator means every file in it
				if (Directory.Exists(strInputPath))
					strInputPath = strInputPath + Path.DirectorySeparatorChar;

				//Make sure the folder exists and we can get the folder
				strInputFolder = Path.GetDirectoryName(strInputPath);
				
				//Make sure we're not sending in a bogus directory
				if(strInputFolder.Length > 0 && Directory.Exists(strInputFolder) == false)
					throw new ArgumentException(@"The input directory does not exist: " + strInputFolder);
			}
			else
			{
				throw new ArgumentException("No input directory was specified");
			}

			//Do we have an input folder
			if (strInputFolder.Length > 0)
			{
				//Get the full-path for the input folder
				strInputPath = Path.GetFullPath(strInputFolder) + Path.DirectorySeparatorChar + Path.GetFileName(strInputPath);
				// The folder is made absolute and the file spec is appended unchanged, so
				// wildcards survive to Directory.GetFiles.
				return strInputPath;
			}
			else
			{
				//No input folder found...use the current directory
				strInputFolder = Directory.GetCurrentDirectory();
				// A bare spec such as "*.txt" has no folder part, so it is resolved against the
				// current directory.
				strInputPath = strInputFolder + Path.DirectorySeparatorChar + Path.GetFileName(strInputPath);
				return strInputPath;
			}
		}

		/// <summary>
		/// An argument is treated as an option and ignored only when its first character is a dash;
		/// every other argument counts as a path.
		/// </summary>
		private bool IsBogusArg(string strArgument)
		{
			//We only care about the paths
			if(strArgument.Substring(0,1).Equals("-")) 
				return true;
			else
				return false;
		}

		/// <summary>
		/// All matching files are collected and checked before the old archive is deleted. A bad
		/// input therefore leaves any previous archive in place.
		/// </summary>
		private void AddFilesToArchive(string strInputPath, string strArchivePath)
		{
			
			//Create an archive object
			Archive zip = new Archive(); 
			
			//Create a files object
			Filenames objInputFiles =  new Filenames();

			//Pull out the informatino
			string strFilePath = Path.GetDirectoryName(strInputPath);
			// The input path holds both the folder and the spec. GetFiles reads only that folder,
			// not its subfolders.
			string strFileSpec = Path.GetFileName(strInputPath);

			//Based on the file-spec get all the file names
			string[] arrFiles;
			// An empty spec means every file in the folder.
			if(strFileSpec.Length > 0)
				arrFiles = Directory.GetFiles(strFilePath,strFileSpec);
			else
				arrFiles = Directory.GetFiles(strFilePath);
			
			//No files found...womp
			if(arrFiles.Length == 0) 
				throw new ArgumentException("No valid files specified");

			//Loop through and add each file to the archive
			foreach(string strFile in arrFiles)
				if(File.Exists(strFile))
					objInputFiles.Add(strFile);
				else 
					throw new ArgumentException(@"Could not find file: " + strFile);
			
			//Delete the old archive
			if (File.Exists(strArchivePath))
				File.Delete(strArchivePath);
			
			//Create the archive
			zip.New(strArchivePath);
			
			try
			{
				//Let tsUtil do some validation
				zip.PreValidateAdd(objInputFiles);

				//Add all the files to the archive
				zip.Add(objInputFiles);
			}
			finally
			{
				//Close the archive so other people may use it, even when tsUtil fails
				zip.Close();
			}
		}

		private void DisplayHelp()
		{
			//Generic help about prtxzip
			System.Console.WriteLine("");
			// Each line is padded to the same width so the right-hand asterisks line up. Keep that
			// width when editing the text.
			System.Console.WriteLine(@"*******************************************************************");
			System.Console.WriteLine(@"* PRTXZIP - zips up Payroll tax files for use with Payroll's      *");
			System.Console.WriteLine(@"*    Download Taxes task.                                         *");
			System.Console.WriteLine(@"*                                                                 *");
			System.Console.WriteLine(@"* USAGE   - prtxzip <options> <output zip> <input folder>         *");
			System.Console.WriteLine(@"*    options:      Can be anything with a dash in front of it,    *");
			System.Console.WriteLine(@"*                  as many as you want. These options don't       *");
			System.Console.WriteLine(@"*                  currently do anything, but are available so    *");
			System.Console.WriteLine(@"*                  existing wzzip command line calls don't have   *");
			System.Console.WriteLine(@"*                  to be changed.  For instance, many wzzip       *");
			System.Console.WriteLine(@"*                  command line calls use -a -p -r.               *");
			System.Console.WriteLine(@"*                  Because of tsUtil limitations, prtxzip can     *");
			System.Console.WriteLine(@"*                  only zip files non recursively from a single   *");
			System.Console.WriteLine(@"*                  folder.                                        *");
			System.Console.WriteLine(@"*    output zip:   Path to the the output zip file.               *");
			System.Console.WriteLine(@"*    input folder: Path to the folder that contains the files to  *");
			System.Console.WriteLine(@"*                  be zipped.  Wildcards are accepted.            *");
			System.Console.WriteLine(@"*                                                                 *");
			System.Console.WriteLine(@"* EXAMPLE  -                                                      *");
			System.Console.WriteLine(@"*    prtxzip -a -p -r C:\output.zip C:\InputFiles\*.*             *");
			System.Console.WriteLine(@"*******************************************************************");
		}
	}
}
