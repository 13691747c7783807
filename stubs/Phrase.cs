// Stand-in for the node's settings (Node.Core.Phrase), read from the host's appSettings. Relative paths are
// taken from the application base directory.
using System;
using System.Configuration;
using System.IO;

namespace Node.Core
{
    public static class Phrase
    {
        public static string LoggerPath
        {
            get { return FullPath(ConfigurationManager.AppSettings["LoggerPath"]); }
        }

        /// <summary>
        /// A folder of the node's own store under the setting NodeDataFolder, created when missing.
        /// </summary>
        internal static string DataFolder(params string[] names)
        {
            string folder = FullPath(Path.Combine(ConfigurationManager.AppSettings["NodeDataFolder"], Path.Combine(names)));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string FullPath(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
