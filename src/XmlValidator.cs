/*
 * Checks an XML document against a rule file. Execute parses the "source" XML and the rule file
 * named by "ruleFullName" into XPathDocuments. It gives XmlRuleValidation a database adapter for
 * "dataSource" under each of its DB source keys and then runs Validates. It returns the original
 * input when the validation message is blank, and the trimmed message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataFlow.Component.Interface;
using Node.Core.Common;
using System.Data;

using Node.Xml;
using Node.Lib.Utility;
using System.Xml;
using Node.Core.Document;
using Node.Core.Data;
using System.IO;
using System.Xml.XPath;

namespace DataFlow.PlugIn.Common 
{
    public class XmlValidator : BaseComponent, IActionComponent
    {
        public XmlValidator() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter source = this.GetActionParameter(input, "source");
                IActionParameter dataSource = this.GetActionParameter(input, "dataSource");
                IActionParameter ruleFullName = this.GetActionParameter(input, "ruleFullName");

                if (source == null
                    || dataSource == null
                    || ruleFullName == null
                    )
                {
                    throw new Exception("Can't find the proper setting for XmlValidator!");
                }

                object inputContent = this.GetValue(source);

                // A null value, or one whose text is empty, is rejected before any parsing.
                if (inputContent == null || string.Concat(inputContent) == string.Empty)
                {
                    throw new Exception("The xml source for XmlValidator is empty!");
                }

                string inputContentStr = "";
                if (inputContent is byte[])
                    inputContentStr = System.Text.Encoding.UTF8.GetString((byte[])inputContent);
                else
                    inputContentStr = string.Concat(inputContent);

                string xmlRule = this.GetFileContent(string.Concat(this.GetValue(ruleFullName)), "RULE");

                XmlReaderSettings inputSettings = new XmlReaderSettings();
                // Inline DTDs in the input are processed, while the null resolver means external
                // DTDs and entities are not fetched.
                inputSettings.DtdProcessing = DtdProcessing.Parse;
                inputSettings.XmlResolver = null;

                // The rule file is read with default XPathDocument settings, unlike the input.
                XPathDocument xpathDocRule = new XPathDocument(new StringReader(xmlRule));
                XPathDocument xpathDocInput = new XPathDocument(XmlReader.Create(new StringReader(inputContentStr), inputSettings));

                XmlRuleValidation xrv = new XmlRuleValidation(xpathDocRule, xpathDocInput);
                    
                // Each key gets the result of a separate GetDBAdapter call, and every call uses
                // the same single "dataSource" value.
                foreach (string dbsrcKey in xrv.DBSource.Keys)
                {
                    xrv.DBSource[dbsrcKey] = this.GetDBAdapter(string.Concat(this.GetValue(dataSource)));
                }

                xrv.Validates();

                string valStr = xrv.GetValidateMessage();
                // A blank message returns the source value as received, so a byte-array input
                // stays a byte array; otherwise the output is the message text. ParameterName is
                // not set here.
                this.OutputParameter.ParameterValue = valStr.Trim() == string.Empty ? inputContent : valStr.Trim();

                this.WriteLog("The XmlValidator process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in XmlValidator process.", ex);
                throw ex;
            }
        }
    }
}
