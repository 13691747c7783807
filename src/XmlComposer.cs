/*
 * Builds an XML document from a template filled with database data. Execute loads a mapper file
 * and a template by the names given in "mapperFullName" and "templateFullName". It hands both to
 * XmlDataComposer together with a database adapter for "dataSource" and passes all other input
 * parameters as key values. The generated XML is returned under the alias with ".xml" added.
 */
using System;
using System.Collections.Generic;
using DataFlow.Component.Interface;
using Node.Core.Common;
using System.Data;

using Node.Xml;
using Node.Lib.Utility;
using System.Xml;
using Node.Core.Document;
using Node.Core.Data;
using System.Collections;

namespace DataFlow.PlugIn.Common 
{
    public class XmlComposer : BaseComponent, IActionComponent
    {
        public XmlComposer() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter xmlTemplate = this.GetActionParameter(input, "templateFullName");
                IActionParameter dataSource = this.GetActionParameter(input, "dataSource");
                IActionParameter mapperFullName = this.GetActionParameter(input, "mapperFullName");

                if (xmlTemplate == null
                    || dataSource == null
                    || mapperFullName == null
                    )
                {
                    throw new Exception("Can't find the proper setting for XmlComposer!");
                }

                // Only the template name is checked for being blank; the mapper name is passed on
                // as it is.
                if (string.Concat(this.GetValue(xmlTemplate)).Trim() == string.Empty)
                {
                    throw new Exception("The xml template for XmlComposer is empty!");
                }

                string mapper = this.GetFileContent(string.Concat(this.GetValue(mapperFullName)), "COMPOSE");

                XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws XmlException when the template content is not well-formed XML,
                // and that ends in the catch block.
                xmlDoc.LoadXml(this.GetFileContent(string.Concat(this.GetValue(xmlTemplate)), "COMPOSE_TEMPLATE"));

                XmlDataComposer xdc = new XmlDataComposer(mapper, xmlDoc);
                xdc.DB = this.GetDBAdapter(string.Concat(this.GetValue(dataSource)));
                Hashtable ht = new Hashtable();

                // The three control parameters are skipped by reference, and every other parameter
                // becomes a key value under its name. Hashtable.Add throws when two parameters
                // share a name, so those names must be unique.
                foreach (IActionParameter ap in input)
                {
                    if (ap == xmlTemplate || ap == dataSource || ap == mapperFullName)
                        continue;
                    else
                        ht.Add(ap.ParameterName, this.GetValue(ap));
                }

                xdc.KeyValues = ht;
                this.OutputParameter.ParameterName = this.AliasName + ".xml";
                this.OutputParameter.ParameterValue = xdc.Generate();

                this.WriteLog("The XmlComposer process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in XmlComposer process.", ex);
                throw ex;
            }
        }
    }
}
