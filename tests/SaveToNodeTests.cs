/*
 * Runs SaveToNode, which writes each document under NodeData/Documents/<TransactionID> with an
 * .info file beside it, and checks the content and the first three info lines. It also checks that
 * XmlTransformer finds a stylesheet by a bare name in NodeData/Configurations/XSLT.
 */
using System.IO;
using System.Linq;
using System.Text;
using DataFlow.Component.Interface;
using Node.Core.Document;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class SaveToNodeTests
    {
        private static string[] Stored(OperationLog log, string name)
        {
            // Returns the document's text, then the type, status and operation lines from its
            // .info file.
            string file = Data("Documents", log.TransactionID, name);
            return new[] { File.ReadAllText(file) }.Concat(File.ReadAllLines(file + ".info").Take(3)).ToArray();
        }

        [Fact]
        public void StoresTextUnderTheFilenameAndDocumentsUnderTheirNames()
        {
            OperationLog log = NewLog();
            // A plain string is stored under filename, typed XML with status Uploaded.
            Run(new SaveToNode(), log, Par("source", "<a>1</a>"), Par("filename", "data.xml"));
            Assert.Equal(new[] { "<a>1</a>", "Type: XML", "Status: Uploaded", "Operation: OP" }, Stored(log, "data.xml"));

            // Marking the log as an external submit changes the recorded status to Submitted.
            log.WebService = OperationWebMethod.SUBMIT_MESSAGE_EXTERNAL;
            var docs = new[] { new NodeDocument { name = "a.txt", type = "FLAT", content = Encoding.UTF8.GetBytes("A") }, new NodeDocument { name = "b.xml", type = "XML", content = Encoding.UTF8.GetBytes("<b/>") } };
            // Each NodeDocument from the previous step is saved under its own name and type, so no
            // filename parameter is needed.
            Run(new SaveToNode(), log, Previous("source", "docs", docs));
            Assert.Equal(new[] { "A", "Type: FLAT", "Status: Submitted", "Operation: OP" }, Stored(log, "a.txt"));
            Assert.Equal(new[] { "<b/>", "Type: XML", "Status: Submitted", "Operation: OP" }, Stored(log, "b.xml"));
        }

        [Fact]
        public void AMissingOrEmptySourceFails()
        {
            OperationLog log = NewLog();
            // A missing source gives the settings message; a source of only spaces gives the
            // empty-source message.
            Assert.Equal("Can't find the proper setting for SaveToNode!", Fails(new SaveToNode(), log, Par("filename", "data.xml")).Message);
            Assert.Equal("The source for SaveToNode is empty!", Fails(new SaveToNode(), log, Par("source", " ")).Message);
            Assert.All(Entries(log), e => Assert.Equal("Failed", e[0]));
            // Neither failure created the transaction's folder.
            Assert.False(Directory.Exists(Data("Documents", log.TransactionID)));
        }

        [Fact]
        public void AStylesheetThatIsNoFileComesFromTheConfigurationStore()
        {
            Directory.CreateDirectory(Data("Configurations", "XSLT"));
            // Places the test stylesheet in the configuration store under a new name, which the
            // transformer then resolves there; the overwrite flag lets a rerun copy it again.
            File.Copy(TestFile("names.xslt"), Data("Configurations", "XSLT", "stored-names.xslt"), true);
            var output = Run(new XmlTransformer(), NewLog(), Par("source", "<Facility><Name>Echo</Name></Facility>"), Par("xsltFullName", "stored-names.xslt"));
            Assert.Equal("<?xml version=\"1.0\"?><names><name>Echo</name></names>", output.ParameterValue);
        }
    }
}
