/*
 * Reformats every XML file under the executable's own folder in place. Main reads a collect method
 * and an optional /f log flag. For /? it shows help and makes desktop shortcuts; otherwise it
 * gathers *.xml files recursively, filtered by last write time, and passes each one to formatCode.
 * formatCode re-indents a file, strips the space before "/>", and counts the file as modified when
 * its text changed. It restores the original bytes when a write fails. The results go into the
 * static counters and list that Main prints at the end, and every message also goes to logFile.txt
 * when /f was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace XMLFormatter
{
    class Program
    {
        /// <summary>
        /// The executable's folder is both the root that is searched for XML files and the target
        /// written into the desktop shortcuts.
        /// </summary>
        private static string globalEXEPath = Assembly.GetExecutingAssembly().Location;
        private static string globalPath = Path.GetDirectoryName(globalEXEPath);
        private static string collectMethod = null;
        private static string isLogWrite = null;
        /// <summary>
        /// Each failed file adds exactly one, because every error branch in formatCode returns
        /// straight after counting.
        /// </summary>
        private static int errorNum = 0;
        private static int modifCounter = 0;
        private static List<string> modifiedFilesList = new List<string>();
        private static bool createShortCuts = true;
        /// <summary>
        /// Per-file snapshots that every formatCode call overwrites: the text is used to detect
        /// changes, and the bytes are used to restore the file after a failed write.
        /// </summary>
        private static string originalContent = null;
        private static byte[] originalBytes = null;


        private static void formatCode(string fileName)
        {
            XDocument xDoc;

            try
            {
                // The file is read into the snapshots only after it parses, so unparsable XML
                // returns before anything is written and the file stays untouched.
                xDoc = XDocument.Load(fileName);
                originalContent = File.ReadAllText(fileName);
                originalBytes = File.ReadAllBytes(fileName);
            }
            catch (Exception ex)
            {
                errorNum++;
                Console.ForegroundColor = ConsoleColor.Red;
                if (isLogWrite != null)
                    writeInFile("\nError fetching XML!\n" + ex.Message + "\n", true);
                Console.WriteLine("\nError fetching XML!\n" + ex.Message);
                Console.ResetColor();
                return;
            }

            string encodingValue = null;
            try
            {
                // With no declaration, Declaration is null, the exception is swallowed and
                // encodingValue stays null; a declaration without an encoding attribute also
                // leaves it null.
                encodingValue = xDoc.Declaration.Encoding;

            }
            catch (Exception)
            {

            }

            // Save with formatted content
            XmlWriterSettings xws = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = false
            };

            // Without a declared encoding, the output gets no declaration and uses the UTF-8
            // without BOM set above; otherwise the declared name, for example "utf-8", chooses the
            // encoding.
            if (encodingValue == null)
            {
                xws.OmitXmlDeclaration = true;
            }
            else
                xws.Encoding = Encoding.GetEncoding(encodingValue);

            

            try
            {
                // XmlWriter.Create truncates the file, so from here on the original content exists
                // only in originalBytes, which a failed save writes back.
                using (var xw = XmlWriter.Create(fileName, xws))
                {
                    xDoc.Save(xw);
                }
            }
            catch (Exception ex)
            {
                errorNum++;
                Console.ForegroundColor = ConsoleColor.Red;
                // Only this exact message is reported as a lock held by another process; every
                // other exception gets the generic error text.
                if (ex.Message.Contains("The requested operation cannot be performed on a file with a user-mapped section open."))
                {
                    if (isLogWrite != null)
                        writeInFile("\nCannot open file! It seems to be used by another process!\n" + ex.Message + "\n", true);
                    Console.WriteLine("\nCannot open file! It seems to be used by another process!\n" + ex.Message);
                }
                else
                {
                    if (isLogWrite != null)
                        writeInFile("\nError!\n" + ex.Message + "\n", true);
                    Console.WriteLine("\nError!\n" + ex.Message);
                }
                Console.ResetColor();
                // Where the file could not even be opened, writing it back fails as well and the
                // file is still whole.
                try
                {
                    File.WriteAllBytes(fileName, originalBytes);
                }
                catch (Exception)
                {

                }
                return;
            }
            

            // Replacing an unwanted empty space
            string[] lines = File.ReadAllLines(fileName, xws.Encoding);
            // XmlWriter writes empty elements as "<item id="1" />"; this turns them into "<item
            // id="1"/>" on every line.
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = lines[i].Replace(" />", "/>");
            }

            // The second write keeps the encoding chosen above, UTF-8 without a BOM, and WriteLine
            // adds a trailing newline to the last line.
            try
            {
                // Write the formatted content out to the file
                using (StreamWriter sw = new StreamWriter(fileName, false, (xws.Encoding is UTF8Encoding) ? new UTF8Encoding(false) : xws.Encoding))
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        sw.WriteLine(lines[i]);
                    }
                }

                // The whole text is compared, so whitespace, line endings and the trailing newline
                // added by WriteLine all count. A file without a final newline is listed as
                // modified even when it is otherwise unchanged.
                if(originalContent != File.ReadAllText(fileName))
                {
                    modifCounter++;
                    modifiedFilesList.Add(fileName);
                }
            }
            catch (Exception ex)
            {
                errorNum++;
                Console.ForegroundColor = ConsoleColor.Red;
                if (ex.Message.Contains("The requested operation cannot be performed on a file with a user-mapped section open."))
                {
                    if (isLogWrite != null)
                        writeInFile("\nCannot open file! It seems to be used by another process!\n" + ex.Message + "\n", true);
                    Console.WriteLine("\nCannot open file! It seems to be used by another process!\n" + ex.Message);
                }
                else
                {
                    if (isLogWrite != null)
                        writeInFile("\nError!\n" + ex.Message + "\n", true);
                    Console.WriteLine("\nError!\n" + ex.Message);
                }
                Console.ResetColor();
                // Where the file could not even be opened, writing it back fails as well and the
                // file is still whole.
                try
                {
                    File.WriteAllBytes(fileName, originalBytes);
                }
                catch (Exception)
                {

                }
                return;
            }

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(" => OK");
            Console.ResetColor();
        }

        /// <summary>
        /// The relative path resolves against the process's current directory, not globalPath. With
        /// append false the log is truncated, which Main uses to start each run's log fresh.
        /// </summary>
        public static void writeInFile(string content, bool append = false)
        {
            string filePath = "logFile.txt";
            using (StreamWriter sw = new StreamWriter(filePath, append))
            {
                sw.WriteLine(content);
            }
        }

        /// <summary>
        /// The parameter must start with one character to drop, such as "/". For example, "/all"
        /// with globalPath C:\Tools\Fmt gives all_Fmt.lnk on the desktop.
        /// </summary>
        public static void makeShortCut(string parameter)
        {
            string shortCutFilePath = null;
            string folderName = null;

            // A root path such as C:\ ends with a separator, so the last split piece is empty and
            // the name falls back to all.lnk.
            folderName = globalPath.Split(Path.DirectorySeparatorChar).Last();

            if (folderName != null && folderName != "")
                shortCutFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), parameter.Substring(1, parameter.Length - 1) + "_" + folderName + ".lnk");
            else
                shortCutFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), parameter.Substring(1, parameter.Length - 1) + ".lnk");

            // An existing shortcut is left as it is, even if it points to an older location of the
            // executable.
            if (!File.Exists(shortCutFilePath))
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();

                IWshRuntimeLibrary.IWshShortcut shortcut = shell.CreateShortcut(shortCutFilePath) as IWshRuntimeLibrary.IWshShortcut;

                // The shortcut runs this executable with the parameter, so launching it is the
                // same as calling the program with /all or /today.
                shortcut.TargetPath = globalEXEPath;
                shortcut.Arguments = parameter;
                shortcut.Save();
            }
        }

        static void Main(string[] args)
        {
            // The version shown is the executable's last write time in invariant yyyy.MM.dd HH:mm
            // form.
            string versionNumber = (globalEXEPath == null) ? "Unknown" : new FileInfo(globalEXEPath).LastWriteTime.ToString("yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

            List<string> goodLogOptions = new List<string>();
            List<string> goodCollectMethods = new List<string>();
            goodCollectMethods.Add("/?");
            goodCollectMethods.Add("/all");
            goodCollectMethods.Add("/week");
            goodCollectMethods.Add("/today");
            goodLogOptions.Add("/f");

            try
            {
                // A missing argument throws IndexOutOfRangeException, which leaves the value null;
                // lowercasing makes both arguments case-insensitive, so /ALL /F is accepted.
                collectMethod = args[0].ToLower();
            }catch(Exception)
            {

            }

            try
            {
                isLogWrite = args[1].ToLower();
            }
            catch (Exception)
            {

            }

           

            // /? is checked before validation, so any second argument is ignored here.
            if (collectMethod == "/?")
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Version number: " + versionNumber);
                Console.WriteLine("Please call this app with the required parameters!\nParameters are not case-sensitive!\n");
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("Syntax:\n\n" + Path.GetFileName(globalEXEPath) + " parameter(s)\n\n\t/all [/f] (Get all xml files)\n\n\tOR\n\n\t/week [/f] (Get xml files modified only in last week)\n\n\tOR\n\n\t/today [/f] (Get xml files modified only today)\n\n\tOR\n\n\t/? (Get help, create icons)\n\n");

                if (createShortCuts)
                {
                    Console.ForegroundColor = ConsoleColor.Cyan;
                    Console.WriteLine("Shortcuts are made on your desktop!\n");
                    makeShortCut("/all");
                    makeShortCut("/today");
                }

                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write("Contact me at xml.helpdesk@tools.example, if you have question!");

                Console.ResetColor();
                Console.ReadKey();
            }
            else
            {
                // Only an empty argument list leaves collectMethod null, so running without
                // arguments formats every file.
                if (collectMethod == null)
                    collectMethod = "/all";

                // A second argument other than /f is rejected, whatever follows it.
                if (!goodCollectMethods.Contains(collectMethod) || (!goodLogOptions.Contains(isLogWrite) && args.Length >= 2))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    // With no arguments collectMethod defaults to a valid value, so args[0] always
                    // exists whenever this line runs, and args[1] when args[0] is valid.
                    Console.WriteLine((goodCollectMethods.Contains(collectMethod) ? args[1] : args[0]) + " is not a supported parameter!\n");
                    Console.ResetColor();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("Supported:\n\n\t" + goodCollectMethods[0] + " OR " + goodCollectMethods[1] + " [" + goodLogOptions[0] + "] OR " + goodCollectMethods[2] + " [" + goodLogOptions[0] + "] OR " + goodCollectMethods[3] + " [" + goodLogOptions[0] + "]\n");
                    Console.Write("Contact me at xml.helpdesk@tools.example, if you have question!");
                    Console.ResetColor();
                    Console.ReadKey();
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Working directory: " + globalPath);
                    Console.WriteLine("Version number: " + versionNumber);
                    Console.WriteLine("\nFile write enabled: " + ((isLogWrite == null) ? "No" : "Yes, Logfile name: logFile.txt"));
                    Console.WriteLine("Collect method: " + collectMethod + "\n");
                    Console.ResetColor();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("For more info, call this app with /? parameter!\n");
                    Console.ResetColor();

                    FileInfo[] xmlFiles=null;
                    string[] xmlFileNames = null;

                    if (collectMethod == "/today")
                    {
                        // The cut-off is 24 hours before now, not midnight, so files from late
                        // yesterday count as today.
                        xmlFiles = Directory.GetFiles(globalPath, "*.xml", SearchOption.AllDirectories).Select(x => new FileInfo(x)).Where(x => x.LastWriteTime >= DateTime.Now.AddDays(-1)).ToArray();
                        xmlFileNames = xmlFiles.Select(x => x.FullName).ToArray();
                    }
                    else if (collectMethod == "/week")
                    {
                        // The week is the last 7 × 24 hours counted back from now.
                        xmlFiles = Directory.GetFiles(globalPath, "*.xml", SearchOption.AllDirectories).Select(x => new FileInfo(x)).Where(x => x.LastWriteTime >= DateTime.Now.AddDays(-7)).ToArray();
                        xmlFileNames = xmlFiles.Select(x => x.FullName).ToArray();
                    }
                    else if (collectMethod == "/all")
                    {
                        xmlFiles = Directory.GetFiles(globalPath, "*.xml", SearchOption.AllDirectories).Select(x => new FileInfo(x)).ToArray();
                        xmlFileNames = xmlFiles.Select(x => x.FullName).ToArray();
                    }

                    // xmlFiles is never null here because the validation above only lets /all,
                    // /week and /today through.
                    if (xmlFiles.Length == 0)
                    {
                        if (isLogWrite != null)
                            writeInFile("No XML file found!", false);
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("No XML file found!");
                        Console.ResetColor();
                        Console.Write("\nPress any key to exit...");
                        Console.ReadKey();
                    }
                    else
                    {
                        if (isLogWrite != null)
                            writeInFile(xmlFiles.Length + " XML file(s) found!\n", false);

                        Console.ForegroundColor = ConsoleColor.Cyan;
                        Console.WriteLine(xmlFiles.Length + " XML file(s) found!\n");
                        Console.ResetColor();

                        // The file name goes out with Write, without a newline, so the " => OK"
                        // from formatCode or its error text finishes the same console line.
                        foreach (string xmlName in xmlFileNames)
                        {
                            if (isLogWrite != null)
                                writeInFile("Analyzing file -> " + xmlName, true);
                            Console.Write("Analyzing file -> " + xmlName);
                            formatCode(xmlName);
                        }

                        Console.ForegroundColor = ConsoleColor.Cyan;
                        if (isLogWrite != null)
                            writeInFile("\n" + modifCounter + " change(s) found in file(s)!", true);
                        Console.WriteLine("\n"+modifCounter + " change(s) found in file(s)!");
                        Console.ResetColor();
                    }

                    // modifCounter and modifiedFilesList always grow together, so the printed list
                    // has modifCounter entries.
                    if(modifCounter > 0)
                    {
                        string printableText = String.Join(Environment.NewLine, modifiedFilesList);
                        if (isLogWrite != null)
                            writeInFile("\nModified file list:\n\n"+ printableText, true);
                        Console.WriteLine("\nModified file list:\n");
                        Console.WriteLine(printableText);
                    }

                    // When no files were found, neither branch runs, because the empty case has
                    // already waited for a key.
                    if (errorNum == 0 && xmlFiles.Length != 0)
                    {
                        if (isLogWrite != null)
                            writeInFile("\nDone!", true);
                        Console.Write("\n\nDone!\n\nPress any key to exit...");
                        Console.ReadKey();
                    }
                    else if (xmlFiles.Length != 0)
                    {
                        if (isLogWrite != null)
                            writeInFile("\nDone!\n\n" + errorNum + " error(s) found! Please check the log!", true);
                        Console.WriteLine("\nDone!\n");
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(errorNum + " error(s) found! Please check the log!");
                        Console.ResetColor();
                        Console.Write("\nPress any key to exit...");
                        Console.ReadKey();
                    }
                }
            }

            
        }
    }
}
