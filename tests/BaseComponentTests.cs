/*
 * Exercises the behaviour shared by every step by way of XmlTransformer. It checks that the
 * logMessage and faultMessage parameters replace the step's own log text and are taken out of the
 * caller's list. It checks that a value can come from a previous step's output, with a DataSet
 * given as its XML, and that a relative XSLT path is read from the application base. Each test
 * builds an OperationLog, runs the step, and checks the output and the log entries in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataFlow.Component.Interface;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// The rules that every step takes from BaseComponent, each through a step that uses it.
    /// </summary>
    public class BaseComponentTests
    {
        [Fact]
        public void LogAndFaultMessagesReplaceTheStepsOwnTextAndLeaveTheCallersList()
        {
            OperationLog log = NewLog();
            IActionParameter logMessage = Par("logMessage", "names listed");
            // The blank faultMessage (" ") still counts as one of the four parameters here.
            var input = new List<IActionParameter> { Par("source", "<a/>"), Par("xsltFullName", "Data/names.xslt"), logMessage, Par("faultMessage", " ") };
            new XmlTransformer { AliasName = "T" }.Execute(input, log);
            // After Execute only source and xsltFullName are left, so 2 of the 4. Both logMessage
            // and faultMessage are removed from the caller's list.
            Assert.DoesNotContain(logMessage, input);
            Assert.Equal(2, input.Count);

            // The missing XSLT file makes the step fail. Its entry uses the class name as the
            // prefix because no AliasName is set, and "no names" is used in place of the step's
            // own fault text.
            Fails(new XmlTransformer(), log, Par("source", "<a/>"), Par("xsltFullName", "missing.xslt"), Par("faultMessage", "no names"));

            List<string[]> entries = Entries(log);
            // The first entry carries the alias "T" and the logMessage text instead of the step's
            // default message.
            Assert.Equal(new[] { "Done", "T: names listed" }, entries[0]);
            Assert.Equal("Failed", entries[1][0]);
            Assert.StartsWith("XmlTransformer: no names - System.Exception: can't find the XSLT configuration 'missing.xslt'", entries[1][1]);
        }

        [Fact]
        public void GetValueFollowsAPreviousStepsOutputAndGivesADataSetAsXml()
        {
            DataSet ds = new DataSet("Facilities");
            ds.Tables.Add("Facility").Columns.Add("Name");
            ds.Tables[0].Rows.Add("Delta");
            // The source is a DataSet from a previous step, which reaches the XSLT as XML. The
            // path value has spaces around it and is still expected to resolve.
            var output = Run(new XmlTransformer(), NewLog(), Previous("source", "facilities.ds", ds), Previous("xsltFullName", "name", "  Data/names.xslt "));
            Assert.Equal("<?xml version=\"1.0\"?><names><name>Delta</name></names>", output.ParameterValue);
        }

        [Fact]
        public void GetFileContentReadsAFileRelativeToTheApplicationBase()
        {
            string current = Directory.GetCurrentDirectory();
            // Moving the current directory to the temp folder shows that "Data/names.xslt" is not
            // resolved against the current directory. The finally block restores it so that later
            // tests are not affected.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                var output = Run(new XmlTransformer(), NewLog(), Par("source", "<Facility><Name>Echo</Name></Facility>"), Par("xsltFullName", "Data/names.xslt"));
                Assert.Equal("<?xml version=\"1.0\"?><names><name>Echo</name></names>", output.ParameterValue);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }
    }
}
