/*
 * Applies an XSLT stylesheet to the XML in the "source" parameter and returns the transformed
 * text. The output is named after the component alias, with an extension chosen from the result.
 * GetFileContent supplies the stylesheet, from a file when one exists and otherwise from the
 * configuration database under type XSLT. Both readers run with no resolver.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Xsl;
using System.IO;
using System.Xml;

using DataFlow.Component.Interface;



namespace DataFlow.PlugIn.Common
{
    public class XmlTransformer : BaseComponent, IActionComponent
    {   
        public XmlTransformer()
        {
        }

        #region IActionComponent Members

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            ActionOperationLog = opLog;
            InputParameter = input;

            try
            {
                IActionParameter source = GetActionParameter(input, "source");
                IActionParameter xsltFullName = GetActionParameter(input, "xsltFullName");

                // Both parameters are required; a missing one is logged as a fault and rethrown.
                if (source == null || xsltFullName == null)
                    throw new Exception("Can't find the proper setting for XmlTransformer!");

                string xmlContent = "";
                object xmlObj = GetValue(source);
                // Byte arrays are decoded as UTF-8. Other values are converted to a string, so a
                // DataSet arrives as its XML text from GetValue.
                if (xmlObj is byte[])
                    xmlContent = (new UTF8Encoding()).GetString((byte[])xmlObj);
                else
                    xmlContent = Convert.ToString(xmlObj);

                XslCompiledTransform myXslCompiledTransform = new XslCompiledTransform();

                string xsltStr = GetFileContent(Convert.ToString(GetValue(xsltFullName)), "XSLT");
                XmlTextReader reader1 = new XmlTextReader(new StringReader(xsltStr));
                // With XmlResolver set to null, this reader resolves no external resources such as
                // DTDs or entities; the XML input reader below is set up the same way.
                reader1.XmlResolver = null;
                myXslCompiledTransform.Load(reader1);

                XmlTextReader reader2 = new XmlTextReader(new StringReader(xmlContent));
                reader2.XmlResolver = null;
                StringWriter writer = new StringWriter();
                XmlTextWriter writer2 = new XmlTextWriter(writer);
                myXslCompiledTransform.Transform(reader2, writer2);
                
                // The text is read from the StringWriter after Transform returns.
                string result = writer.ToString();

                // The first test wins. Any "<html" anywhere gives a name such as "Step2.html",
                // even if an XML declaration is also present. A declaration alone gives ".xml",
                // and anything else gives the bare alias. This renames the reused output
                // parameter, which starts out named "output".
                if(result.IndexOf("<html", StringComparison.CurrentCultureIgnoreCase) != -1)
                    OutputParameter.ParameterName = AliasName + ".html";
                else if(result.IndexOf("<?xml", StringComparison.CurrentCultureIgnoreCase) != -1)
                    OutputParameter.ParameterName = AliasName + ".xml";
                else
                    OutputParameter.ParameterName = AliasName;
                
                OutputParameter.ParameterValue = result;
                WriteLog("The XmlTransformer process is done.");
                return OutputParameter;
            }
            catch (Exception ex)
            {
                WriteFault("There is a problem in XmlTransformer process.", ex);
                throw ex;
            }

        }

        #endregion
    }
}
