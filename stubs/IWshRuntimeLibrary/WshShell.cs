// Stand-in for the Windows Script Host shell object (COM, Windows only), so that /? runs under Mono.
// Save() writes a plain text file, the target path and the arguments one a line, in place of a .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string FullName { get { return fullName; } }

        public string Arguments { get; set; }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllLines(fullName, new[] { TargetPath, Arguments });
        }
    }
}
