/*
 * Calls database routines on Database.Source through the StoredProcedure step and checks the shape
 * of the result: a single value comes back as text named StoredProcedure.xml, and several rows
 * come back as a DataSet named StoredProcedure.ds. Parameters other than spName, dataSource and
 * commandtimeout are passed to the routine as arguments.
 */
using System.Data;
using System.Linq;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class StoredProcedureTests
    {
        [Fact]
        public void ASingleValueComesBackAsXmlNamedText()
        {
            OperationLog log = NewLog();
            // The arguments a "1" and b "x" come back joined as "1-x".
            var output = Run(new StoredProcedure(), log, Par("spName", "join_text"), Par("dataSource", Database.Source), Par("a", "1"), Par("b", "x"), Par("commandtimeout", "20"));
            Assert.Equal("StoredProcedure.xml", output.ParameterName);
            Assert.Equal("1-x", output.ParameterValue);
            Assert.Equal("Done", Entries(log).Single()[0]);
        }

        [Fact]
        public void SeveralRowsComeBackAsTheDataSet()
        {
            // Resets facility so that the state "NJ" matches exactly the first two rows.
            Database.Execute("DELETE FROM facility; INSERT INTO facility VALUES ('Alpha', 'Newark', 'NJ'), ('Beta', 'Trenton', 'NJ'), ('Gamma', 'Albany', 'NY')");
            var output = Run(new StoredProcedure(), NewLog(), Par("spName", "facilities_in"), Par("dataSource", Database.Source), Par("state", "NJ"));
            Assert.Equal("StoredProcedure.ds", output.ParameterName);
            DataTable table = ((DataSet)output.ParameterValue).Tables[0];
            // The DataSet's first table holds the two NJ rows in this order.
            Assert.Equal(new[] { "Alpha Newark", "Beta Trenton" }, table.Rows.Cast<DataRow>().Select(r => r["name"] + " " + r["city"]));
        }

        [Fact]
        public void AnOutputArgumentIsDeclaredAsAnOutputParameter()
        {
            // A value starting with "output:" declares the argument as an output parameter, and
            // its returned value becomes the step's output.
            var output = Run(new StoredProcedure(), NewLog(), Par("spName", "greet"), Par("dataSource", Database.Source), Par("a", "node"), Par("greeting", "output:200"));
            Assert.Equal("hello node", output.ParameterValue);
        }

        [Fact]
        public void BadSettingsFailWithTheirFaultLogged()
        {
            OperationLog log = NewLog();
            // Each bad setting fails with its own message: a non-numeric timeout, an empty name, a
            // data source in the wrong format, and an unknown routine.
            Assert.Equal("The command time out is not numeric!", Fails(new StoredProcedure(), log, Par("spName", "join_text"), Par("dataSource", Database.Source), Par("commandtimeout", "abc")).Message);
            Assert.Equal("The stored procedure name is empty!", Fails(new StoredProcedure(), log, Par("spName", ""), Par("dataSource", Database.Source)).Message);
            Assert.StartsWith("The data source format", Fails(new StoredProcedure(), log, Par("spName", "join_text"), Par("dataSource", "Host=127.0.0.1")).Message);
            Fails(new StoredProcedure(), log, Par("spName", "no_such_function"), Par("dataSource", Database.Source));
            // All four failures are logged as Failed with the same prefix.
            Assert.Equal(4, Entries(log).Count(e => e[0] == "Failed" && e[1].StartsWith("StoredProcedure: There is a problem in calling stored procedure. - ")));
        }
    }
}
