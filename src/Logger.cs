/*
 * Writes one text entry for the current operation to the node log file. Execute builds the entry
 * in a StringBuilder: a time stamp, then optional lines for the transaction ID, data flow name and
 * requester IP, then the "attachment" content. It passes the text to Node.Core.Logging.Logger at
 * Phrase.LoggerPath and returns the output parameter unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataFlow.Component.Interface;
using Node.Core.Logging;
using System.Data;
using Node.Core.Document;

namespace DataFlow.PlugIn.Common 
{
    public class Logger : BaseComponent, IActionComponent
    {
        public Logger() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter transaction = this.GetActionParameter(input, "transactionID");
                IActionParameter dataFlow = this.GetActionParameter(input, "dataFlow");
                IActionParameter reqIP = this.GetActionParameter(input, "RequestedIP");
                IActionParameter attachment = this.GetActionParameter(input, "attachment");

                StringBuilder sb = new StringBuilder();

                sb.AppendLine();
                sb.AppendLine("Date Time: " + DateTime.Now.ToString());

                // These parameters only switch lines on; the printed values come from opLog, not
                // from the parameters.
                if (this.CheckValue(transaction))
                    sb.AppendLine("Transaction ID: " + opLog.TransactionID);

                if (this.CheckValue(dataFlow))
                    sb.AppendLine("DataFlow: " + opLog.OperationName);

                if (this.CheckValue(reqIP))
                    sb.AppendLine("Requested IP: " + opLog.RequestedIP);
                
                // Strings are written as they are, byte arrays and document contents are decoded
                // as UTF-8, and a DataSet is written as its XML. A value of any other type adds
                // nothing.
                if (attachment != null && attachment.ParameterValue != null)
                {
                    object value = this.GetValue(attachment);

                    if (value is string)
                        sb.AppendLine((string)value); 
                    else if (value is byte[])
                        sb.AppendLine(new UTF8Encoding().GetString((byte[])value));
                    else if (value is DataSet)
                        sb.AppendLine(((DataSet)value).GetXml());
                    else if (value is NodeDocument[])
                    {
                        foreach (NodeDocument nd in (NodeDocument[])value)
                            sb.AppendLine(new UTF8Encoding().GetString(nd.content));
                    }
                }

                sb.AppendLine();

                Node.Core.Logging.Logger nodeLog = new Node.Core.Logging.Logger(Node.Core.Phrase.LoggerPath, 5);
                nodeLog.Log(sb.ToString(), 4);

                this.WriteLog("The probe process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in probe process.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when the parameter exists and its text parses as a Boolean. "true" or
        /// "TRUE" gives true, while "1", "yes", "" or a missing parameter gives false.
        /// </summary>
        private bool CheckValue(IActionParameter ap)
        {
            bool result = false;

            if (ap == null)
                return result;

            bool.TryParse(string.Concat(this.GetValue(ap)), out result);

            return result;  
        }
    }
}
