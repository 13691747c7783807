/*
 * Runs the ExternalAPI step, which loads a class by assembly file name and type name and runs it
 * as a step, and checks one working chain and the ways loading can fail. The working case loads
 * XmlTransformer with its stylesheet, so the output and the log lines come from that step, yet all
 * of them carry the ExternalAPI prefix.
 */
using System;
using System.Linq;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class ExternalAPITests
    {
        [Fact]
        public void RunsAStepLoadedFromAnAssembly()
        {
            OperationLog log = NewLog();
            // source and xsltFullName are passed on to the loaded XmlTransformer; the output is
            // named ExternalAPI.xml, not XmlTransformer.xml as when XmlTransformer runs on its
            // own.
            var output = Run(new ExternalAPI(), log, Par("dllFullName", "DataFlow.PlugIn.Common.dll"), Par("classFullName", "DataFlow.PlugIn.Common.XmlTransformer"),
                Par("source", "<Facility><Name>Echo</Name></Facility>"), Par("xsltFullName", "Data/names.xslt"));
            Assert.Equal("ExternalAPI.xml", output.ParameterName);
            Assert.Equal("<?xml version=\"1.0\"?><names><name>Echo</name></names>", output.ParameterValue);
            // Two entries in this order: the inner transformer's completion message, then
            // ExternalAPI's own.
            Assert.Equal(new[] { "ExternalAPI: The XmlTransformer process is done.", "ExternalAPI: The calling external API process is done." }, Entries(log).Select(e => e[1]));
        }

        [Fact]
        public void AClassThatIsNoStepOrAMissingAssemblyFails()
        {
            OperationLog log = NewLog();
            // A type that loads but is not a step comes out as an InvalidCastException.
            Assert.IsType<InvalidCastException>(Fails(new ExternalAPI(), log, Par("dllFullName", "Node.Stubs.dll"), Par("classFullName", "Node.Lib.Utility.WinZip")));
            Fails(new ExternalAPI(), log, Par("dllFullName", "DataFlow.PlugIn.Common.dll"), Par("classFullName", "DataFlow.PlugIn.Common.Nothing"));
            Fails(new ExternalAPI(), log, Par("dllFullName", "Missing.dll"), Par("classFullName", "DataFlow.PlugIn.Common.XmlTransformer"));
            var entries = Entries(log);
            // Each failure, whatever its cause, is logged with the same prefix followed by the
            // underlying message; entries[1] and entries[2] belong to the second and third calls
            // and name the missing class and the missing assembly.
            Assert.All(entries, e => Assert.StartsWith("ExternalAPI: There is a problem in external API process. - ", e[1]));
            Assert.Contains("'DataFlow.PlugIn.Common.Nothing'", entries[1][1]);
            Assert.Contains("'Missing.dll'", entries[2][1]);
        }
    }
}
