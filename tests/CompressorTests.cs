/*
 * Round-trips data through Compressor and then Decompressor, first with an array of NodeDocuments
 * and then with a single byte source. The tests check the archive names, the document types given
 * on extraction, the contents and the log. Further tests cover naming an archive when the filename
 * is blank and failing on an empty source or on bytes that are not an archive.
 */
using System;
using System.Linq;
using System.Text;
using Node.Core.Document;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class CompressorTests
    {
        /// <summary>
        /// The type is left empty, so the types in the result must have been set during extraction:
        /// FLAT for a.txt and XML for b.xml.
        /// </summary>
        private static NodeDocument Doc(string name, string text)
        {
            return new NodeDocument { name = name, type = "", content = Encoding.UTF8.GetBytes(text) };
        }

        [Fact]
        public void DocumentsAndASingleTextRoundTripThroughBothSteps()
        {
            OperationLog log = NewLog();
            var zip = Run(new Compressor(), log, Previous("source", "docs", new[] { Doc("a.txt", "first"), Doc("b.xml", "<b/>") }), Par("filename", "both"));
            // The filename "both" gets ".zip" appended, while "DATA.ZIP" below is kept exactly as
            // given.
            Assert.Equal("both.zip", zip.ParameterName);
            var docs = (NodeDocument[])Run(new Decompressor(), log, Previous("source", zip.ParameterName, zip.ParameterValue), Par("filename", "out")).ParameterValue;
            Assert.Equal(new[] { "a.txt FLAT first", "b.xml XML <b/>" }, docs.Select(d => d.name + " " + d.type + " " + Encoding.UTF8.GetString(d.content)).OrderBy(s => s));

            zip = Run(new Compressor(), log, Previous("source", "notes.txt", Encoding.UTF8.GetBytes("some notes")), Par("filename", "DATA.ZIP"));
            Assert.Equal("DATA.ZIP", zip.ParameterName);
            // An archive made from a single source unpacks to plain text under the filename "out",
            // not to a document array.
            var text = Run(new Decompressor(), log, Previous("source", "DATA.ZIP", zip.ParameterValue), Par("filename", "out"));
            Assert.Equal("out", text.ParameterName);
            Assert.Equal("some notes", text.ParameterValue);
            // There are four Done entries, one for each of the four runs that share this log.
            Assert.Equal(4, Entries(log).Count(e => e[0] == "Done"));
        }

        [Fact]
        public void AnEmptyFilenameNamesTheArchiveAfterTheOperation()
        {
            OperationLog log = NewLog();
            log.OperationName = "Nightly";
            var zip = Run(new Compressor(), log, Par("source", "text"), Par("filename", " "));
            // A blank filename gives the operation name, then 14 to 21 digits, then ".zip", for
            // example "Nightly" followed by digits and ".zip".
            Assert.Matches(@"^Nightly\d{14,21}\.zip$", zip.ParameterName);
        }

        [Fact]
        public void AnEmptySourceOrABrokenArchiveFailsWithItsFaultLogged()
        {
            OperationLog log = NewLog();
            // A source of only a space counts as empty.
            Assert.Equal("The source for compressor is empty!", Fails(new Compressor(), log, Par("source", " "), Par("filename", "data")).Message);
            Fails(new Decompressor(), log, Par("source", Encoding.UTF8.GetBytes("not an archive")), Par("filename", "out"));
            var entries = Entries(log);
            Assert.StartsWith("Compressor: There is a problem in compressor process. - System.Exception: The source for compressor is empty!", entries[0][1]);
            // Decompressor's default fault text has no full stop before " - ", unlike
            // Compressor's.
            Assert.StartsWith("Decompressor: There is a problem in decompressor process - ", entries[1][1]);
            Assert.All(entries, e => Assert.Equal("Failed", e[0]));
        }
    }
}
