// Stand-in for the node's operation log (Node.Core.API.Logging): one line per entry in the file
// OperationLog.txt under NodeDataFolder.
using System;
using System.IO;

namespace Node.Core.API
{
    public class Logging
    {
        public const string FileName = "OperationLog.txt";

        public void UpdateOperationLog(int operationLogId, string status, string message, string user, bool isAppend)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, operationLogId, status, user, message);
            File.AppendAllText(Path.Combine(Phrase.DataFolder(), FileName), entry + Environment.NewLine);
        }
    }
}
