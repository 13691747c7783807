/*
 * Drives NodeWebServices through submit, query and solicit calls in both node versions, and
 * NodeWSGetStatus, against a node whose received documents appear as files under NodeData/Nodes.
 * The submission records kept by OperationManager are checked as well. A submit returns the
 * transaction ID the node assigned, and that ID names the folder of the stored documents. Each
 * submission also adds a record keyed by operation name, and the tests keep these apart by giving
 * each log a fresh "OP" plus Guid name. GetStatus then reads those records, stores each result and
 * drops finished records from the lookup by operation name.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DataFlow.Component.Interface;
using Node.Core.Data.SQLServer;
using Node.Core.Document;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// NodeWebServices and NodeWSGetStatus against the stand-in node.
    /// </summary>
    public class NodeWebServicesTests
    {
        private const string Url = "http://node.example/ws";

        /// <summary>
        /// Builds the parameters every call shares (address, version, method, credentials and data
        /// flow "FLOW") and appends the call-specific ones after them.
        /// </summary>
        private static IActionParameter[] Call(string version, string method, params IActionParameter[] more)
        {
            return new[] { Par("nodeURI", Url), Par("nodeVersion", version), Par("webMethod", method), Par("authUser", "user"), Par("authPassword", "secret"), Par("dataflow", "FLOW") }.Concat(more).ToArray();
        }

        /// <summary>
        /// A file that the stand-in node keeps for Url.
        /// </summary>
        private static string NodeFile(params string[] names)
        {
            // The escaped address serves as one folder name; below it, files sit by transaction
            // ID, document type and name, for example NodeFile(id, "XML", "data.xml").
            return Data("Nodes", Uri.EscapeDataString(Url), Path.Combine(names));
        }

        private static string Submit(OperationLog log, string version, string text)
        {
            // Sends the text as one document named data.xml and returns the step's output value,
            // which is the submission's transaction ID.
            return (string)Run(new NodeWebServices(), log, Call(version, "submit", Par("source", text), Par("filename", "data.xml"))).ParameterValue;
        }

        /// <summary>
        /// The version matches in any letter case, and "Web2" is recorded upper-cased as "WEB2".
        /// </summary>
        [Theory]
        [InlineData("web1")]
        [InlineData("Web2")]
        public void SubmitSendsTheDocumentsAndRecordsTheSubmission(string version)
        {
            OperationLog log = NewLog();
            log.OperationName = "OP" + Guid.NewGuid();
            string id = Submit(log, version, "<a>1</a>");
            Assert.Equal("<a>1</a>", File.ReadAllText(NodeFile(id, "XML", "data.xml")));
            // Exactly one record exists for the unique operation name; it holds the upper-cased
            // version, the address, the data flow and the node's transaction ID.
            DataRow record = new OperationManager().GetOperationManagerTransByOpName(log.OperationName).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { version.ToUpper(), Url, "FLOW", id }, new[] { record["VERSION_NO"], record["SUBMITTED_URL"], record["DATA_FLOW"], record["SUPPLIED_TRANS_ID"] });

            // A NodeDocument list from a previous step is sent as it is, and each document lands
            // under its own type folder.
            var docs = new[] { new NodeDocument { name = "a.txt", type = "FLAT", content = new byte[] { 65 } }, new NodeDocument { name = "b.xml", type = "XML", content = Encoding.UTF8.GetBytes("<b/>") } };
            // With sendTransID "True", the log's own TransactionID is sent and returned, so the
            // files appear under log.TransactionID instead of under a node-assigned ID.
            var output = Run(new NodeWebServices(), log, Call(version, "submit", Previous("source", "docs", docs), Par("sendTransID", "True")));
            Assert.Equal(log.TransactionID, output.ParameterValue);
            Assert.True(File.Exists(NodeFile(log.TransactionID, "FLAT", "a.txt")));
        }

        [Fact]
        public void QueryPassesTheOtherParametersInOrderOrByName()
        {
            // request, rowID and maxRows fill the request attributes; state and city become the
            // query's parameters.
            var extra = new[] { Par("request", "GetFacilities"), Par("rowID", "0"), Par("maxRows", "10"), Par("state", "NJ"), Par("city", "Newark") };
            string web1 = (string)Run(new NodeWebServices(), NewLog(), Call("web1", "query", extra)).ParameterValue;
            // The rowID parameter is written as the rowId attribute.
            Assert.Contains("request=\"GetFacilities\" rowId=\"0\" maxRows=\"10\"", web1);
            // web1 numbers the remaining parameters by position from 1; carriage returns are
            // stripped so the check holds for either line ending.
            Assert.Contains("<parameter position=\"1\">NJ</parameter>\n  <parameter position=\"2\">Newark</parameter>", web1.Replace("\r", ""));
            string web2 = (string)Run(new NodeWebServices(), NewLog(), Call("web2", "query", extra)).ParameterValue;
            // web2 passes the same parameters by name.
            Assert.Contains("<parameter name=\"state\">NJ</parameter>\n  <parameter name=\"city\">Newark</parameter>", web2.Replace("\r", ""));
            // A solicit call returns a transaction ID, and the node keeps its result under that ID
            // as result.xml.
            string solicited = (string)Run(new NodeWebServices(), NewLog(), Call("web2", "solicit", extra)).ParameterValue;
            Assert.True(File.Exists(NodeFile(solicited, "XML", "result.xml")));
        }

        [Fact]
        public void BlankCredentialsOrMissingSettingsFailAndASolicitedTokenReplyIsSkipped()
        {
            OperationLog log = NewLog();
            // A password made only of spaces counts as blank and is refused with an
            // UnauthorizedAccessException.
            Assert.IsType<UnauthorizedAccessException>(Fails(new NodeWebServices(), log, Par("nodeURI", Url), Par("nodeVersion", "web2"), Par("webMethod", "submit"), Par("authUser", "user"), Par("authPassword", " "), Par("source", "x")));
            // Leaving out nodeURI fails with the settings message.
            Assert.Equal("Can't find the proper setting for NodeWebServices!", Fails(new NodeWebServices(), log, Par("nodeVersion", "web1"), Par("webMethod", "submit"), Par("authUser", "u"), Par("authPassword", "p")).Message);
            // With the log marked as a solicit run, a token call returns null and is logged as
            // Done, even though the address and credentials are empty.
            log.WebService = OperationWebMethod.Solicit;
            Assert.Null(Run(new NodeWebServices(), log, Par("nodeURI", ""), Par("nodeVersion", "web1"), Par("webMethod", "submit"), Par("authUser", ""), Par("authPassword", ""), Par("authMethod", "token")));
            // The two failures and then the skipped call, in call order.
            Assert.Equal(new[] { "Failed", "Failed", "Done" }, Entries(log).Select(e => e[0]));
        }

        [Fact]
        public void GetStatusStoresTheResultOfEachSubmissionOnce()
        {
            OperationLog log = NewLog();
            log.OperationName = "OP" + Guid.NewGuid();
            // Two submissions go under this operation, the second with the unclosed XML "<a>1". A
            // third goes under another operation, and GetStatus must leave it alone.
            Submit(log, "web1", "<a>1</a>");
            Submit(log, "web2", "<a>1");
            OperationLog other = NewLog();
            other.OperationName = "OP" + Guid.NewGuid();
            Submit(other, "web1", "<a>1</a>");
            var status = new[] { Par("operationName", log.OperationName), Par("authUser", "user"), Par("authPassword", "secret") };

            // Neither submission reaches the status names given in this first run, so both records
            // stay listed.
            Run(new NodeWSGetStatus(), log, status.Concat(new[] { Par("completedStatus", "Processed"), Par("errorStatus", "Rejected") }).ToArray());
            DataTable submitted = new OperationManager().GetOperationManagerTransByOpName(log.OperationName);
            Assert.Equal(2, submitted.Rows.Count);

            Run(new NodeWSGetStatus(), log, status.Concat(new[] { Par("completedStatus", "Completed"), Par("errorStatus", "Failed") }).ToArray());
            // submitted was read before the second run, so its SUBMIT_ID values still reach the
            // records after they leave the list.
            var records = submitted.Rows.Cast<DataRow>().Select(r => new OperationManager().GetOperationManagerTrans((int)r["SUBMIT_ID"])).ToList();
            // The well-formed submission completed and the unclosed one failed.
            Assert.Equal(new[] { "Completed", "Failed" }, records.Select(r => r.Status));
            // The failed submission's stored content is compressed, and Decompressor gives back
            // the original text.
            Assert.Equal("<a>1", Run(new Decompressor(), log, Par("source", records[1].FileContent), Par("filename", "out")).ParameterValue);
            // Once both records have a final status they are no longer found by operation name,
            // while the other operation's record remains.
            Assert.Empty(new OperationManager().GetOperationManagerTransByOpName(log.OperationName).Rows);
            Assert.Single(new OperationManager().GetOperationManagerTransByOpName(other.OperationName).Rows);
        }
    }
}
