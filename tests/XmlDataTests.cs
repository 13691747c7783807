/*
 * Runs XmlComposer, XmlPopulator and XmlValidator against the test database, using the template,
 * mapping and rule files under Data. Facilities builds input from facilities.xml with its state
 * code replaced. One sample can therefore give good data or an empty state that the table's check
 * refuses.
 */
using System.IO;
using System.Linq;
using System.Text;
using Node.Core.Document;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// XmlComposer, XmlPopulator and XmlValidator against the test database.
    /// </summary>
    public class XmlDataTests
    {
        private static byte[] Facilities(string state)
        {
            // Replaces each quoted "NY" value: Facilities("NY") leaves the sample unchanged and
            // Facilities("") empties the state.
            return Encoding.UTF8.GetBytes(File.ReadAllText(TestFile("facilities.xml")).Replace("\"NY\"", "\"" + state + "\""));
        }

        [Fact]
        public void ComposerFillsTheTemplateWithTheRowsOfTheState()
        {
            // Three rows, two of them in NJ, so the composer should yield exactly Alpha and Beta.
            Database.Execute("DELETE FROM facility; INSERT INTO facility VALUES ('Alpha', 'Newark', 'NJ'), ('Beta', 'Trenton', 'NJ'), ('Gamma', 'Albany', 'NY')");
            OperationLog log = NewLog();
            var output = Run(new XmlComposer(), log, Par("templateFullName", "Data/facility-template.xml"), Par("mapperFullName", "Data/facility-map.xml"),
                Par("dataSource", Database.Source), Par("state", "NJ"));
            Assert.Equal("XmlComposer.xml", output.ParameterName);
            // One Facility element is filled into the template per matching row, in row order.
            Assert.Equal("<Facilities><Facility state=\"NJ\"><Name>Alpha</Name><City>Newark</City></Facility><Facility state=\"NJ\"><Name>Beta</Name><City>Trenton</City></Facility></Facilities>", output.ParameterValue);
            // An empty templateFullName fails with its own message, and that failure is the log's
            // second entry.
            Assert.Equal("The xml template for XmlComposer is empty!", Fails(new XmlComposer(), log, Par("templateFullName", ""), Par("mapperFullName", "m"), Par("dataSource", Database.Source)).Message);
            Assert.Equal("Failed", Entries(log)[1][0]);
        }

        [Fact]
        public void PopulatorLoadsEveryRowOrNone()
        {
            Database.Execute("DELETE FROM facility_load");
            OperationLog log = NewLog();
            // Only the XML document is loaded; the one-byte FLAT document beside it adds no rows.
            var docs = new[] { new NodeDocument { name = "a.txt", type = "FLAT", content = new byte[] { 1 } }, new NodeDocument { name = "f.xml", type = "XML", content = Facilities("NY") } };
            // batch tags the inserted rows, so each run can be counted on its own.
            var output = Run(new XmlPopulator(), log, Previous("source", "docs", docs), Par("dataSource", Database.Source), Par("mapperFullName", "Data/facility-populate.xml"), Par("batch", "7"));
            Assert.Equal("XmlPopulator.txt", output.ParameterName);
            Assert.Equal("SUCCESS", output.ParameterValue);
            // All three facilities in the sample are loaded.
            Assert.Equal(3L, Database.Execute("SELECT count(*) FROM facility_load WHERE batch = 7"));

            // An empty state breaks the table's state check, so nothing from batch 8 is kept. The
            // step still returns, with the error text as its output, and logs Done with the error
            // code in its message.
            output = Run(new XmlPopulator(), log, Previous("source", "f.xml", Facilities("")), Par("dataSource", Database.Source), Par("mapperFullName", "Data/facility-populate.xml"), Par("batch", "8"));
            Assert.Contains("facility_load_state_check", (string)output.ParameterValue);
            Assert.Equal(0L, Database.Execute("SELECT count(*) FROM facility_load WHERE batch = 8"));
            Assert.Equal("Done", Entries(log)[1][0]);
            Assert.StartsWith("XmlPopulator: XmlPopulator process is done with Error:23514", Entries(log)[1][1]);
        }

        [Fact]
        public void ValidatorGivesEachFailedRuleALine()
        {
            // Drops Albany's City and turns the NY codes into "XX", so two rules fail.
            string bad = File.ReadAllText(TestFile("facilities.xml")).Replace("<City>Albany</City>", "").Replace("\"NY\"", "\"XX\"");
            var output = Run(new XmlValidator(), NewLog(), Par("source", bad), Par("dataSource", Database.Source), Par("ruleFullName", "Data/facility-rules.xml"));
            // Each failed rule contributes one line of its message.
            Assert.Equal("A facility has no city.\nA facility has an unknown state code.", ((string)output.ParameterValue).Replace("\r", ""));
        }

        [Fact]
        public void ValidatorPassesGoodInputOnUnchanged()
        {
            OperationLog log = NewLog();
            byte[] good = Facilities("NY");
            var output = Run(new XmlValidator(), log, Previous("source", "good.xml", good), Par("dataSource", Database.Source), Par("ruleFullName", "Data/facility-rules.xml"));
            // Input that passes every rule comes back as the very same byte array.
            Assert.Same(good, output.ParameterValue);
            // An empty source fails and is logged as Failed, after the earlier Done.
            Assert.Equal("The xml source for XmlValidator is empty!", Fails(new XmlValidator(), log, Par("source", ""), Par("dataSource", Database.Source), Par("ruleFullName", "r")).Message);
            Assert.Equal(new[] { "Done", "Failed" }, Entries(log).Select(e => e[0]));
        }
    }
}
