// Stand-in for the node's log file writer (Node.Core.Logging.Logger).
using System.IO;

namespace Node.Core.Logging
{
    public class Logger
    {
        private string path;
        private int level;

        public Logger(string path, int level)
        {
            this.path = path;
            this.level = level;
        }

        /// <summary>
        /// Appends the message when its level is at or below the logger's level, creating the file's folder when missing.
        /// </summary>
        public void Log(string message, int level)
        {
            if (level <= this.level)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, message);
            }
        }
    }
}
