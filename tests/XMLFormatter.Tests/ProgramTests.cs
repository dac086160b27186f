/*
 * Runs XMLFormatter.exe under mono end to end. Each test copies the exe into a new folder, writes
 * XML files there, starts it through run, and then checks both the captured output and the files
 * on disk. Every scenario, including bad parameters and failed writes, must end with exit code 0
 * within 60 seconds, or run fails the test. Dispose then removes everything the test made.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace XMLFormatter.Tests
{
    /// <summary>
    /// Runs the built XMLFormatter.exe under Mono as its users do: copied into a new folder of
    /// XML files, started there with standard input closed.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own root, named by a
        /// GUID with no dashes.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private const string messy = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root><a x=\"1\"><c /></a></root>";
        /// <summary>
        /// The expected result keeps the declaration, indents by two spaces, writes "&lt;c /&gt;"
        /// as "&lt;c/&gt;", ends lines with \n and ends with a newline.
        /// </summary>
        private const string messyFormatted = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root>\n  <a x=\"1\">\n    <c/>\n  </a>\n</root>\n";

        public void Dispose()
        {
            // The recursive delete also removes the logs and the home folder that a test made
            // under root.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The folder name appears in shortcut names, so the default "Data" gives all_Data.lnk in
        /// the help test.
        /// </summary>
        private string newFolder(string name = "Data")
        {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            // The exe comes from the test output folder and sits beside the XML files, so the run
            // finds them below its own folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "XMLFormatter.exe"), Path.Combine(folder, "XMLFormatter.exe"));
            return folder;
        }

        private static string write(string folder, string name, string content)
        {
            string path = Path.Combine(folder, name);
            // This creates any subfolders in name, such as sub for nested.xml.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// With fileSizeLimited, bash lets the program write no file past 1 KiB, so a larger write
        /// fails with an I/O error partway.
        /// </summary>
        private static string run(string folder, string arguments, string home = null, bool fileSizeLimited = false)
        {
            // Trim drops the trailing space when arguments is empty, so the "" case runs the exe
            // with no parameter.
            ProcessStartInfo psi = new ProcessStartInfo("mono", ("XMLFormatter.exe " + arguments).Trim())
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // Overriding HOME moves the desktop the program writes shortcuts to into a folder
            // under root.
            if (home != null)
                psi.Environment["HOME"] = home;
            if (fileSizeLimited)
            {
                // Example: "XMLFormatter.exe /all" becomes -c "trap '' XFSZ; ulimit -f 1; exec
                // mono XMLFormatter.exe /all". Ignoring XFSZ makes an oversized write fail with an
                // error instead of killing the process. exec makes mono's exit code the one that
                // is checked.
                psi.Arguments = "-c \"trap '' XFSZ; ulimit -f 1; exec mono " + psi.Arguments + "\"";
                psi.FileName = "bash";
            }

            using (Process process = Process.Start(psi))
            {
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Theory]
        [InlineData("/all")]
        [InlineData("")]
        public void AllFormatsEveryFileBelowTheExeFolder(string arguments)
        {
            string folder = newFolder();
            string top = write(folder, "top.xml", messy);
            string nested = write(folder, Path.Combine("sub", "nested.xml"), "<r><x>1</x><y /></r>");
            string tidy = write(folder, "tidy.xml", "<r>\n  <x>1</x>\n</r>\n");
            string broken = write(folder, "broken.xml", "<r><x>");
            string latin = Path.Combine(folder, "latin.xml");
            string latinTidy = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\n<r>\n  <x>caf\u00e9</x>\n</r>\n";
            File.WriteAllText(latin, latinTidy, Encoding.Latin1);

            string output = run(folder, arguments);

            Assert.Equal(messyFormatted, File.ReadAllText(top));
            Assert.Equal("<r>\n  <x>1</x>\n  <y/>\n</r>\n", File.ReadAllText(nested));
            Assert.Equal("<r>\n  <x>1</x>\n</r>\n", File.ReadAllText(tidy));
            // A file that fails to parse stays byte for byte, costs one error, and is left out of
            // the changes.
            Assert.Equal("<r><x>", File.ReadAllText(broken));
            Assert.Equal(latinTidy, File.ReadAllText(latin, Encoding.Latin1));
            // Five files are found. top and nested change, tidy and latin are already formatted,
            // and broken is the one error.
            Assert.Contains("5 XML file(s) found!", output);
            Assert.Contains("Error fetching XML!", output);
            Assert.Contains("2 change(s) found in file(s)!", output);
            Assert.Contains("Modified file list:\n\n" + top + "\n" + nested + "\n", output);
            Assert.Contains("1 error(s) found! Please check the log!", output);
        }

        [Fact]
        public void FailedSaveWritesTheOriginalBack()
        {
            string folder = newFolder();
            // Formatted, this file grows past the 1 KiB that the run may write.
            string original = "<r>" + string.Concat(Enumerable.Range(0, 100).Select(i => "<a>" + i + "</a>")) + "</r>";
            string big = write(folder, "big.xml", original);

            string output = run(folder, "/all", fileSizeLimited: true);

            Assert.Contains("1 error(s) found!", output);
            // The failed save must leave exactly the original text, not a partial write.
            Assert.Equal(original, File.ReadAllText(big));
        }

        [Theory]
        [InlineData("/week", true)]
        [InlineData("/today", false)]
        public void WeekAndTodayOnlyTakeRecentlyWrittenFiles(string arguments, bool takesThreeDaysOld)
        {
            string folder = newFolder();
            string now = write(folder, "now.xml", messy);
            string threeDays = write(folder, "three.xml", messy);
            string tenDays = write(folder, "ten.xml", messy);
            // The file written now falls in both windows. The file from three days ago falls only
            // in /week, and the one from ten days ago falls in neither.
            File.SetLastWriteTime(threeDays, DateTime.Now.AddDays(-3));
            File.SetLastWriteTime(tenDays, DateTime.Now.AddDays(-10));

            string output = run(folder, arguments);

            Assert.Contains("Collect method: " + arguments, output);
            Assert.Equal(messyFormatted, File.ReadAllText(now));
            Assert.Equal(takesThreeDaysOld ? messyFormatted : messy, File.ReadAllText(threeDays));
            Assert.Equal(messy, File.ReadAllText(tenDays));
        }

        [Fact]
        public void LogOptionWritesTheReportToLogFile()
        {
            string folder = newFolder();
            string top = write(folder, "top.xml", messy);

            // Options are matched without regard to case.
            string output = run(folder, "/ALL /F");

            Assert.Contains("File write enabled: Yes, Logfile name: logFile.txt", output);
            string log = File.ReadAllText(Path.Combine(folder, "logFile.txt"));
            Assert.StartsWith("1 XML file(s) found!\n", log);
            Assert.Contains("Analyzing file -> " + top + "\n", log);
            Assert.Contains("1 change(s) found in file(s)!", log);
            Assert.Contains("Modified file list:\n\n" + top, log);
            // The log gets the same report as the console, from the file count through to Done.
            Assert.EndsWith("\nDone!\n", log);
        }

        [Theory]
        [InlineData("/bogus", "/bogus")]
        [InlineData("/all /x", "/x")]
        public void UnsupportedParameterTouchesNoFile(string arguments, string reported)
        {
            string folder = newFolder();
            string top = write(folder, "top.xml", messy);

            string output = run(folder, arguments);

            Assert.Contains(reported + " is not a supported parameter!", output);
            Assert.Contains("Supported:\n\n\t/? OR /all [/f] OR /week [/f] OR /today [/f]", output);
            Assert.Equal(messy, File.ReadAllText(top));
            Assert.False(File.Exists(Path.Combine(folder, "logFile.txt")));
        }

        [Fact]
        public void FolderWithoutXmlSaysSo()
        {
            string output = run(newFolder(), "/all");

            Assert.Contains("No XML file found!", output);
        }

        [Fact]
        public void HelpPrintsSyntaxAndMakesDesktopShortcuts()
        {
            string folder = newFolder("Data");
            // home sits beside Data under root, so Dispose deletes it as well.
            string home = Path.Combine(Path.GetDirectoryName(folder), "home");
            string desktop = Path.Combine(home, "Desktop");
            Directory.CreateDirectory(desktop);
            string exe = Path.Combine(folder, "XMLFormatter.exe");

            string output = run(folder, "/?", home);

            Assert.Contains("Version number: ", output);
            Assert.Contains("XMLFormatter.exe parameter(s)", output);
            Assert.Contains("Shortcuts are made on your desktop!", output);
            // A shortcut here is a text file holding the exe's full path and then its argument,
            // one per line.
            Assert.Equal(new[] { exe, "/all" }, File.ReadAllLines(Path.Combine(desktop, "all_Data.lnk")));
            Assert.Equal(new[] { exe, "/today" }, File.ReadAllLines(Path.Combine(desktop, "today_Data.lnk")));

            // Running /? again must leave an existing shortcut as it is.
            File.WriteAllText(Path.Combine(desktop, "all_Data.lnk"), "old");
            run(folder, "/?", home);

            Assert.Equal("old", File.ReadAllText(Path.Combine(desktop, "all_Data.lnk")));
        }
    }
}
