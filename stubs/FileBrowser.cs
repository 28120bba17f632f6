// Stand-in for AnotherFileBrowser (AnotherFileBrowser.Windows): the folder dialog prints "Folder:" and
// reads the chosen folder from standard input; an empty line cancels.
using System;

namespace AnotherFileBrowser.Windows
{
    public class BrowserProperties
    {
        public string filter;
        public int filterIndex;
    }

    public class FileBrowser
    {
        public void OpenFolderBrowser(BrowserProperties _properties, Action<string> _onSuccess)
        {
            Console.WriteLine("Folder:");
            string _path = Console.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(_path)) _onSuccess(_path);
        }
    }
}
