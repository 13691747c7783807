/*
 * Unpacks a zip archive held in memory and returns its contents. Execute takes the archive bytes
 * from "source", either directly or from the first document typed ZIP, and passes them to
 * ExtractZip. It shapes the result by entry count: several entries come back as a NodeDocument
 * array and a single entry as decoded text. The "filename" value becomes the output name.
 */
using System;
using System.Collections.Generic;
using DataFlow.Component.Interface;
using Node.Lib.Utility;
using System.Collections;
using System.Data;
using System.IO;

using Node.Core.Document; 

namespace DataFlow.PlugIn.Common 
{
    public class Decompressor : BaseComponent, IActionComponent
    {
        public Decompressor() : base() { }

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
                    throw new Exception("Can't find the proper setting for Decompressor!");
                }

                if (source.ParameterValue == null)
                {
                    throw new Exception("The source value is invalid.");
                }

                object value = this.GetValue(source);

                // Only the first document whose type is "ZIP", in any case, is used. If none
                // matches, value stays the array and fails the byte[] check below.
                if (value is NodeDocument[])
                {
                    foreach (NodeDocument nd in (NodeDocument[])value)
                    {
                        if (nd.type.ToUpper() == "ZIP")
                        {
                            value = nd.content;
                            break;
                        }
                    }
                }

                if (!(value is byte[]))
                {
                    throw new Exception("The source value is not a byte[].");
                }
                
                WinZip winZip = new WinZip();
                Hashtable ht = winZip.ExtractZip((byte[])value); 

                // A null table returns OutputParameter untouched, without setting its name or
                // writing the done log.
                if (ht == null)
                    return this.OutputParameter;

                // Hashtable enumeration does not follow the order of the archive, so the documents
                // in ndResult can come out in any order. Each document's type comes from
                // GetFileType on the entry name.
                if (ht.Keys.Count > 1)
                {
                    NodeDocument[] ndResult = new NodeDocument[ht.Keys.Count];
                    int docIndex = 0;
                    foreach (string key in ht.Keys)
                    {
                        NodeDocument nd = new NodeDocument();
                        nd.name = key;
                        nd.type = this.GetFileType(key);
                        nd.content = (byte[])ht[key];
                        ndResult[docIndex++] = nd;
                    }

                    this.OutputParameter.ParameterValue = ndResult;
                }
                else
                {
                    // With one entry, its bytes are read as text: the StreamReader picks the
                    // encoding from a byte order mark and falls back to UTF-8. With zero entries
                    // the loop does nothing and ParameterValue is not set here.
                    foreach (string key in ht.Keys)
                        {
                            MemoryStream stmDoc = new MemoryStream((byte[])ht[key]);
                            stmDoc.Position = 0;
                            StreamReader sr = new StreamReader(stmDoc, true);

                            this.OutputParameter.ParameterValue = sr.ReadToEnd();

                            stmDoc.Close();
                            sr.Close();
                        }
                }

                this.OutputParameter.ParameterName = string.Concat(this.GetValue(filename));

                this.WriteLog("The decompressor process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in decompressor process", ex);
                throw ex;
            }
        }
    }
}
