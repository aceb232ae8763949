// Stand-in for the StandaloneFileBrowser plug-in (namespace SFB): no dialog can be shown. OpenFilePanel
// returns the paths listed (separated by the path separator) in the environment variable SFB_OPEN_FILE,
// else an empty array: the user picked nothing.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var env = Environment.GetEnvironmentVariable("SFB_OPEN_FILE");
            if (string.IsNullOrEmpty(env)) return new string[0];
            var paths = env.Split(System.IO.Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            return multiselect ? paths : paths.Take(1).ToArray();
        }
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            OpenFilePanel(title, directory, new[] { new ExtensionFilter("", extension) }, multiselect);
    }
}
