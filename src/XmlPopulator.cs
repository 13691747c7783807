/*
 * Loads an XML document into the database. Execute takes XML text from "source", loads the mapper
 * named by "mapperFullName", and runs XmlDataPopulator. The populator gets a database adapter for
 * "dataSource" and all other input parameters as key values. Its Convert result is returned under
 * the alias with ".txt" added, and the log entry tells success from error by comparing that result
 * with xdp.SUCCESS.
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
using System.Collections;

namespace DataFlow.PlugIn.Common 
{
    public class XmlPopulator : BaseComponent, IActionComponent
    {
        public XmlPopulator() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter source = this.GetActionParameter(input, "source");
                IActionParameter dataSource = this.GetActionParameter(input, "dataSource");
                IActionParameter mapperFullName = this.GetActionParameter(input, "mapperFullName");

                if (source == null
                    || dataSource == null
                    || mapperFullName == null
                    )
                {
                    throw new Exception("Can't find the proper setting for XmlPopulator!");
                }

                // The check works on the value's text, so a NodeDocument array always passes here,
                // even when none of its documents is XML.
                if (string.Concat(this.GetValue(source)) == string.Empty)
                {
                    throw new Exception("The xml source for XmlPopulator is empty!");
                }

                string inputContent = "";
                object oInputContent = this.GetValue(source);

                // The first document typed "XML", in any case, is decoded as UTF-8. With no such
                // document, inputContent stays "" and LoadXml below throws.
                if (oInputContent is NodeDocument[])
                {
                    foreach (NodeDocument nd in (NodeDocument[])oInputContent)
                    {
                        if (nd.type.ToUpper() == "XML")
                        {
                            inputContent = Encoding.UTF8.GetString(nd.content);
                            break;
                        }

                    }
                }
                else
                {
                    // Byte arrays are decoded as UTF-8, and values of any other type are used as
                    // their text.
                    if (oInputContent is byte[])
                    {
                        inputContent = System.Text.Encoding.UTF8.GetString((byte[])oInputContent);
                    }
                    else
                    {
                        inputContent = string.Concat(oInputContent);
                    }
                }

                string xmlSettings = this.GetFileContent(string.Concat(this.GetValue(mapperFullName)), "POPULATE");

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external entities and DTDs that the input refers to are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inputContent);

                XmlDataPopulator xdp = new XmlDataPopulator(xmlSettings, xmlDoc);
                xdp.DB = this.GetDBAdapter(string.Concat(this.GetValue(dataSource)));
                Hashtable ht = new Hashtable();

                // The three control parameters are skipped by reference. Key values need unique
                // names, because Hashtable.Add throws on a repeat.
                foreach (IActionParameter ap in input)
                {
                    if (ap == source || ap == dataSource || ap == mapperFullName)
                        continue;
                    else
                        ht.Add(ap.ParameterName, this.GetValue(ap));
                }

                xdp.SetKeyValuePairs(ht);
                this.OutputParameter.ParameterName = this.AliasName + ".txt";
                this.OutputParameter.ParameterValue = xdp.Convert();

                // A result other than xdp.SUCCESS is logged as an error but is still returned as
                // the output rather than thrown.
                if ((string)this.OutputParameter.ParameterValue == xdp.SUCCESS)
                    this.WriteLog("The XmlPopulator process is done.");
                else
                    this.WriteLog("XmlPopulator process is done with Error:" + this.OutputParameter.ParameterValue);

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in XmlPopulator process.", ex);
                throw ex;
            }
        }
    }
}
