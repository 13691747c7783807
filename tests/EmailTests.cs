/*
 * Runs the Email step against a local SMTP server started for the test, then reads the delivered
 * message from the server's redirected standard output and checks its headers, body and
 * attachment. A second test runs with no server listening and checks that the error text is
 * returned and logged as a fault.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// The mail server of App.config (127.0.0.1:2525), Debian's aiosmtpd, is started here.
    /// </summary>
    public class EmailTests
    {
        private static Process StartMailServer()
        {
            // "-u" makes Python write its output unbuffered, so the printed message can be read
            // line by line while the server is still running.
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:2525") { UseShellExecute = false, RedirectStandardOutput = true });
            // The port is polled up to 100 times, 100 ms apart, so the wait is about 10 seconds.
            // If it never opens, the server is killed and a timeout is thrown.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 2525).Close();
                    return server;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            server.Kill();
            throw new TimeoutException("aiosmtpd did not start.");
        }

        [Fact]
        public void SendsOneNoticeToEachAddressWithTheAttachment()
        {
            OperationLog log = NewLog();
            Process server = StartMailServer();
            try
            {
                // The trailing ";" in toList gives no extra address, so the To header lists
                // exactly the two addresses.
                var output = Run(new Email(), log, Par("toList", "a@example.org;b@example.org;"), Par("subject", "Report"), Par("content", "two lines"),
                    Previous("attachment", "report.xml", Encoding.UTF8.GetBytes("<report/>")));
                // An empty ParameterValue means that the send succeeded.
                Assert.Equal("", output.ParameterValue);
                StringBuilder message = new StringBuilder();
                string line;
                // Lines are read up to the server's END MESSAGE marker, so only the first message
                // received is checked.
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("END MESSAGE"))
                    message.AppendLine(line);
                Assert.Contains("To: a@example.org, b@example.org" + Environment.NewLine, message.ToString());
                // The subject gets the log's transaction id appended in brackets.
                Assert.Contains("Subject: Report - [" + log.TransactionID + "]", message.ToString());
                Assert.Contains("two lines", message.ToString());
                Assert.Contains("content-disposition: attachment; filename=report.xml", message.ToString());
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("<report/>")), message.ToString());
            }
            finally
            {
                // The server is killed in finally so that port 2525 is freed even when an
                // assertion fails.
                server.Kill();
            }
            Assert.Equal(new[] { "Done", "Email: The email process is done." }, Entries(log).Single());
        }

        [Fact]
        public void AFailedSendReturnsTheErrorAndLogsAFault()
        {
            OperationLog log = NewLog();
            // No server is listening in this test, so the send fails. The returned error text is
            // the same text that ends the logged fault.
            var output = Run(new Email(), log, Par("toList", "a@example.org"), Par("subject", "Report"));
            Assert.NotEqual("", output.ParameterValue);
            var entry = Entries(log).Single();
            Assert.Equal("Failed", entry[0]);
            Assert.Equal("Email: There is a problem in email process. - " + output.ParameterValue, entry[1]);
            // Without toList the step returns null.
            Assert.Null(Run(new Email(), log, Par("subject", "Report")));
        }
    }
}
