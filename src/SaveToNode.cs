/*
 * Stores the "source" value as one or more documents in the node's document database under the
 * current transaction. Execute first turns the source into name-to-bytes entries and then uploads
 * through the IDocuments object from DBManager. A NodeDocument array is uploaded document by
 * document with a message type taken from the web method. Any other value is uploaded as a single
 * named entry marked "Uploaded".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using DataFlow.Component.Interface;
using Node.Lib.Utility; 
using Node.Core.Document;
using Node.Core.Data; 
using System.Collections;
using Node.Core.Common;
using Node.Core.Data.Interfaces;

namespace DataFlow.PlugIn.Common 
{
    public class SaveToNode : BaseComponent, IActionComponent
    {
        public SaveToNode() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter source = this.GetActionParameter(input, "source");
                IActionParameter filename = this.GetActionParameter(input, "filename");

                if (source == null)
                {
                    throw new Exception("Can't find the proper setting for SaveToNode!");
                }
                if (source.ParameterValue == null || string.Concat(source.ParameterValue).Trim() == string.Empty)
                {
                    throw new Exception("The source for SaveToNode is empty!");
                }

                object sobj = this.GetValue(source);
                string sname = this.GetName(source);

                // A non-empty "filename" value replaces the source's own name for single-value
                // sources. It has no effect on NodeDocument arrays, which keep their own names.
                string filenameStr = string.Concat(this.GetValue(filename));
                if (filenameStr != "")
                    sname = filenameStr;

                Hashtable ht = new Hashtable();

                // Hashtable.Add throws on a repeated or null name, so two documents with the same
                // name stop the whole run before anything is uploaded.
                if (sobj is NodeDocument[])
                {
                    foreach (NodeDocument nd in (NodeDocument[])sobj)
                    {
                        ht.Add(nd.name, nd.content);
                    }
                }
                else if (sobj is DataSet)
                {
                    // A DataSet is stored as the UTF-8 bytes of its XML; strings and other values
                    // are stored as the UTF-8 bytes of their text.
                    ht.Add(sname, new UTF8Encoding().GetBytes(((DataSet)sobj).GetXml()));
                }
                else if (sobj is byte[])
                {
                    ht.Add(sname, (byte[])sobj);
                }
                else if (sobj is string)
                {
                    ht.Add(sname, new UTF8Encoding().GetBytes((string)sobj));
                }
                else
                {
                    ht.Add(sname, new UTF8Encoding().GetBytes(string.Concat(sobj)));
                }

                DBManager dbMgr = new DBManager();
                IDocuments docs = dbMgr.GetDocumentsDB();

                if (sobj is NodeDocument[])
                {
                    string msgType = "Uploaded";

                    // External submissions are recorded as "Submitted", while internal submissions
                    // and every other web method keep "Uploaded".
                    switch (opLog.WebService)
                    {
                        case OperationWebMethod.SUBMIT_MESSAGE_EXTERNAL:
                            msgType = "Submitted";
                            break;
                        case OperationWebMethod.SUBMIT_MESSAGE_INTERNAL:
                            msgType = "Uploaded";
                            break;
                    }

                    foreach (NodeDocument nd in (NodeDocument[])sobj)
                    {
                        docs.UploadDocuments(nd, opLog.TransactionID, opLog.OperationName, msgType, DateTime.Now, opLog.UserName);
                    }
                }
                else
                {
                    foreach (string key in ht.Keys)
                    {
                        string extendName = "";
                        int index = 0;

                        // The extension is the upper-cased text after the last dot. For example,
                        // "report.xml" gives "XML", "data.tar.gz" gives "GZ", and a name with no
                        // dot or ending in a dot gives "".
                        if ((index = key.LastIndexOf(".")) != -1)
                            extendName = key.Substring(index + 1).ToUpper();

                        docs.UploadDocuments(key, extendName, (byte[])ht[key], opLog.TransactionID, opLog.OperationName, "Uploaded", DateTime.Now, opLog.UserName);
                    }
                }

                this.WriteLog("The SaveToNode process is done.");
                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in SaveToNode process.", ex);
                throw ex;
            }
        }
    }
}
