/*
 * Opens the system file browser with a given file selected. Each IOpen class wraps the path in
 * quotes and runs a platform command through RuntimeProcessRunner: nautilus on Linux, "open -n -R"
 * on macOS and "explorer.exe /select," on Windows. OpenFactory reports that opening is possible
 * and returns the Windows variant. IOHelper checks whether a file exists.
 */
using System.IO;

namespace JaltaVan.Shared
{	
    public class IOHelper : IIOHelper
    {
        public bool FileExists(string file)
        {
            return File.Exists(file);
        }
    }

    public class LinuxOpen : IOpen
    {
        public void OpenFolderToDisplayFile(string filePath)
        {
            filePath = "\"" + filePath + "\"";
            new RuntimeProcessRunner("nautilus", filePath).Execute();
        }
    }
    
    public class OSXOpen : IOpen
    {
        public void OpenFolderToDisplayFile(string filePath)
        {
            filePath = "\"" + filePath + "\"";
            new RuntimeProcessRunner("open", string.Format("-n -R {0}", filePath)).Execute();
        }
    }
    
    public class WinOpen : IOpen
    {
        public void OpenFolderToDisplayFile(string filePath)
        {
            // Quoting keeps a path with spaces as one argument, e.g. /select,"C:\My Files\a.txt".
            filePath = "\"" + filePath + "\"";
            new RuntimeProcessRunner("explorer.exe", string.Format("/select,{0}", filePath)).Execute();
        }
    }
    
    public static class OpenFactory
    {
        public static bool PlatformCanOpen()
        {
            return true;
        }
        
        public static IOpen CreateOpen()
        {
            return new WinOpen();
        }
    }
}
