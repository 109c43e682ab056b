/*
 * Runs prtxzip through its entry point with chosen arguments, captures what it prints, and checks
 * the zip it writes by reading each entry back as name and content. Each test gets its own temp
 * root holding an input folder with a.txt, b.txt and c.csv, and Dispose deletes that root
 * recursively. Run puts Console.Out back even when the entry point throws, and the current-folder
 * test puts the working folder back the same way.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;

namespace prtxzip.Tests
{
	/// <summary>
	/// Runs prtxzip through its own entry point. One class, since the tests swap Console.Out
	/// and the current folder.
	/// </summary>
	public class ZipTaxesTests : IDisposable
	{
		/// <summary>
		/// Failed runs are matched on their first printed line against this prefix, and on their
		/// seventh line against the start of the usage text.
		/// </summary>
		private const string strFailure = "PRTXZIP encountered a failure: ";
		private const string strUsage = "* USAGE   - prtxzip <options> <output zip> <input folder>";
		private readonly string strRoot = Directory.CreateTempSubdirectory("prtxzip").FullName;
		private readonly string strIn;

		public ZipTaxesTests()
		{
			//An input folder with two .txt files and one .csv
			strIn = Path.Combine(strRoot, "in");
			Directory.CreateDirectory(strIn);
			File.WriteAllText(Path.Combine(strIn, "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(strIn, "b.txt"), "beta");
			File.WriteAllText(Path.Combine(strIn, "c.csv"), "gamma");
		}

		public void Dispose()
		{
			Directory.Delete(strRoot, true);
		}

		private static string Run(params string[] args)
		{
			//Start the program as a user would and read what it prints
			TextWriter objOut = Console.Out;
			StringWriter objWriter = new StringWriter();
			Console.SetOut(objWriter);
			try
			{
				// The entry point is static, so the target is null, and args is wrapped in an
				// object array so that it fills the entry point's single string array parameter.
				Assembly.Load("prtxzip").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(objOut);
			}
			return objWriter.ToString();
		}

		private static string[] Entries(string strZip)
		{
			//Each entry of the zip as "name:content", in name order
			using (ZipArchive objZip = ZipFile.OpenRead(strZip))
				return objZip.Entries.OrderBy(e => e.FullName)
					.Select(e => e.FullName + ":" + new StreamReader(e.Open()).ReadToEnd()).ToArray();
		}

		[Fact]
		public void ArchivesMatchingFilesIntoNewFolder()
		{
			string strZip = Path.Combine(strRoot, "out", "sub", "taxes.zip");

			// The out and sub folders don't exist yet, so this also checks that the program
			// creates them, and only the two .txt files should match the spec.
			string strPrinted = Run("-a", "-p", "-r", strZip, Path.Combine(strIn, "*.txt"));

			Assert.Equal("Files were successfully archived to " + strZip + Environment.NewLine, strPrinted);
			Assert.Equal(new[] { "a.txt:alpha", "b.txt:beta" }, Entries(strZip));
		}

		[Fact]
		public void FolderOrTrailingSeparatorZipsEveryFileAndReplacesOldArchive()
		{
			string strZip = Path.Combine(strRoot, "taxes.zip");

			//The folder as the usage text names it, and with a trailing separator
			foreach (string strInput in new[] { strIn, strIn + Path.DirectorySeparatorChar })
			{
				// Writing a file that isn't a zip first checks that the old archive is replaced,
				// not opened or added to.
				File.WriteAllText(strZip, "older archive");

				string strPrinted = Run(strZip, strInput);

				Assert.StartsWith("Files were successfully archived to ", strPrinted);
				Assert.Equal(new[] { "a.txt:alpha", "b.txt:beta", "c.csv:gamma" }, Entries(strZip));
			}
		}

		[Fact]
		public void BareSpecIsReadFromCurrentFolder()
		{
			string strCurrent = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(strIn);
			try
			{
				// The zip goes one level up, to strRoot/taxes.zip, so the archive doesn't land in
				// the folder being zipped.
				Run(Path.Combine("..", "taxes.zip"), "*.csv");
			}
			finally
			{
				Directory.SetCurrentDirectory(strCurrent);
			}

			Assert.Equal(new[] { "c.csv:gamma" }, Entries(Path.Combine(strRoot, "taxes.zip")));
		}

		[Fact]
		public void FailuresPrintMessageThenUsage()
		{
			string strZip = Path.Combine(strRoot, "taxes.zip");
			string strMissing = Path.Combine(strRoot, "missing");
			File.WriteAllText(strZip, "older archive");

			string[][] arrRuns =
			{
				new string[] { },
				new string[] { "-a", strZip },
				new string[] { strZip, Path.Combine(strMissing, "*.txt") },
				new string[] { strZip, Path.Combine(strIn, "*.pdf") },
			};
			string[] arrMessages =
			{
				"No output file was specified",
				"No input directory was specified",
				"The input directory does not exist: " + strMissing,
				"No valid files specified",
			};

			for (int i = 0; i < arrRuns.Length; i++)
			{
				string[] arrLines = Run(arrRuns[i]).Split(Environment.NewLine);
				Assert.Equal(strFailure + arrMessages[i], arrLines[0]);
				// Index 6 is the seventh line, so five unchecked lines sit between the message and
				// the usage line.
				Assert.StartsWith(strUsage, arrLines[6]);
			}
			// The text survives all four failed runs, so none of them wrote over the existing
			// archive.
			Assert.Equal("older archive", File.ReadAllText(strZip));
		}
	}
}
