/*
 * Packs one input into a zip archive held in memory and returns the archive bytes under a file
 * name. Execute reads the "source" and "filename" parameters and turns the source into
 * name-to-bytes entries in a Hashtable. It hands the table to the zip helper's CreateZip and puts
 * the result and the ".zip" name on OutputParameter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataFlow.Component.Interface;
using Node.Lib.Utility;
using System.Collections;
using System.Data;

using Node.Core.Document;

namespace DataFlow.PlugIn.Common 
{
    public class Compressor : BaseComponent, IActionComponent
    {
        public Compressor() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter source = this.GetActionParameter(input, "source");
                IActionParameter filename = this.GetActionParameter(input, "filename");

                if (source == null
                    || filename == null
                    )
                {
                    throw new Exception("Can't find the proper setting for Compressor!");
                }

                // string.Concat turns the value into text, so a value whose text is only
                // whitespace is also rejected as empty.
                if (source.ParameterValue == null || string.Concat(source.ParameterValue).Trim() == string.Empty)
                {
                    throw new Exception("The source for compressor is empty!");
                }

                WinZip winZip = new WinZip();
                Hashtable ht = new Hashtable();

                object value = this.GetValue(source);
                string name = this.GetName(source);
                string fname = string.Concat(this.GetValue(filename));

                // A blank filename falls back to the operation name plus a timestamp down to
                // fractions of a second. The FFFFFFF part drops trailing zeros, so the length of
                // the name can vary.
                if (string.IsNullOrEmpty(fname.Trim()))
                {
                    fname = opLog.OperationName + DateTime.Now.ToString("yyyyMMddHHmmssFFFFFFF");
                }

                // Each NodeDocument becomes its own entry, and Hashtable.Add throws when two
                // documents share a name, which lands in the catch below. Any other type gives one
                // entry under the source's name: a DataSet is stored as its XML and other values
                // as the UTF-8 bytes of their text.
                if (value is NodeDocument[])
                {
                    foreach (NodeDocument nd in (NodeDocument[])value)
                    {
                        ht.Add(nd.name, nd.content);
                    }
                }
                else if (value is DataSet)
                {
                    ht.Add(name, new UTF8Encoding().GetBytes(((DataSet)value).GetXml()));
                }
                else if (value is byte[])
                {
                    ht.Add(name, (byte[])value);
                }
                else
                {
                    ht.Add(name, new UTF8Encoding().GetBytes(string.Concat(value)));
                }

                // The suffix check ignores case, so "report" becomes "report.zip" while
                // "Report.ZIP" is kept as it is.
                fname = fname.Trim().EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase) ? fname : fname + ".zip";
                this.OutputParameter.ParameterValue = winZip.CreateZip(ht);
                this.OutputParameter.ParameterName = fname;
                
                this.WriteLog("The compressor process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in compressor process.", ex);
                throw ex;
            }
        }
    }
}
