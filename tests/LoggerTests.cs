/*
 * Runs the Logger step and reads back only what it appended to the shared log file at
 * Node.Core.Phrase.LoggerPath, by noting the file's length before the run. A flag counts as set
 * only when its text is "true", in any letter case.
 */
using System.IO;
using System.Linq;
using System.Text;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class LoggerTests
    {
        private static string LogFile
        {
            get { return Node.Core.Phrase.LoggerPath; }
        }

        [Fact]
        public void AppendsAnEntryWithTheChosenLines()
        {
            OperationLog log = NewLog();
            // The entry is cut from this offset onward, which works only because Steps turns off
            // parallel test runs, so no other test writes to the file in between.
            long before = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            // "TRUE" and "true" switch on their lines and "false" leaves Requested IP out; the
            // attachment's bytes arrive as the output of a previous step, and their text is
            // written into the entry.
            Run(new Logger(), log, Par("transactionID", "TRUE"), Par("dataFlow", "true"), Par("RequestedIP", "false"), Previous("attachment", "note.txt", Encoding.UTF8.GetBytes("a note")));
            string entry = File.ReadAllText(LogFile).Substring((int)before);
            Assert.Matches(@"Date Time: .*\d", entry);
            Assert.Contains("Transaction ID: " + log.TransactionID, entry);
            // "OP" is the OperationName that NewLog gives every log.
            Assert.Contains("DataFlow: OP", entry);
            Assert.Contains("a note", entry);
            Assert.DoesNotContain("Requested IP", entry);
            // Exactly one status and message pair is written for this log.
            Assert.Equal(new[] { "Done", "Logger: The probe process is done." }, Entries(log).Single());
        }

        [Fact]
        public void OnlyTrueCountsForAFlag()
        {
            long before = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            // "yes" and "1" are not "true", so neither line appears.
            Run(new Logger(), NewLog(), Par("transactionID", "yes"), Par("RequestedIP", "1"));
            string entry = File.ReadAllText(LogFile).Substring((int)before);
            Assert.DoesNotContain("Transaction ID", entry);
            Assert.DoesNotContain("Requested IP", entry);
        }
    }
}
