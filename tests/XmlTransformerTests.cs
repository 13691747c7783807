/*
 * Applies Data/names.xslt to facilities.xml, passed as bytes from a previous step, and expects
 * text named XmlTransformer.xml that lists every facility name in document order. Exactly one Done
 * entry is logged.
 */
using System.Linq;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class XmlTransformerTests
    {
        [Fact]
        public void TransformsWithAStylesheetFile()
        {
            OperationLog log = NewLog();
            var output = Run(new XmlTransformer(), log, Previous("source", "in.xml", System.IO.File.ReadAllBytes(TestFile("facilities.xml"))), Par("xsltFullName", "Data/names.xslt"));
            Assert.Equal("XmlTransformer.xml", output.ParameterName);
            Assert.Equal("<?xml version=\"1.0\"?><names><name>Alpha</name><name>Beta</name><name>Gamma</name></names>", output.ParameterValue);
            Assert.Equal(new[] { "Done", "XmlTransformer: The XmlTransformer process is done." }, Entries(log).Single());
        }
    }
}
