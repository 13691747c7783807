/*
 * Sends an email built from the "toList", "subject", "content" and optional "attachment"
 * parameters. The server host, port, credentials and sender come from system configuration. The
 * transaction ID is added to the subject, and the mail helper's error message becomes the output
 * value. An empty message is logged as success; any other text is logged as a fault without
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DataFlow.Component.Interface;
using System.Collections;
using Node.Lib.Utility;
using System.Net.Mail;
using System.IO;
using Node.Core.Biz.Objects;

namespace DataFlow.PlugIn.Common
{
    public class Email : BaseComponent, IActionComponent
    {
        public Email()
        {
        }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            ActionOperationLog = opLog;
            InputParameter = input;

            try
            {
                IActionParameter toList = GetActionParameter(input, "toList");
                IActionParameter subject = GetActionParameter(input, "subject");
                IActionParameter content = GetActionParameter(input, "content");
                IActionParameter attachment = GetActionParameter(input, "attachment");

                // With no recipient list the component returns null and writes no log entry.
                if(toList == null)      return null;

                Node.Lib.Utility.Email email = new Node.Lib.Utility.Email();
                // Recipients are separated by semicolons. Empty entries are not removed, so a
                // trailing semicolon adds an empty recipient.
                email.ToList = new ArrayList(Convert.ToString(GetValue(toList)).Split(";".ToCharArray()));
                email.Subject = subject == null ? "" : Convert.ToString(GetValue(subject));
                email.Body = content == null ? "" : Convert.ToString(GetValue(content));
                // For example, subject "Daily load" with transaction "T1" becomes "Daily load -
                // [T1]".
                email.Subject = email.Subject + " - [" + opLog.TransactionID + "]";

                if (attachment != null && attachment.ParameterValue != null)
                {
                    object attachmentObj = GetValue(attachment);

                    byte[] attachmentContent = null;
                    // Byte arrays are attached unchanged. Any other value, such as a string or the
                    // XML text GetValue makes from a DataSet, is encoded as UTF-8. The
                    // attachment's file name comes from GetName, so a nested parameter supplies
                    // the inner name.
                    if (attachmentObj is byte[])
                        attachmentContent = (byte[])attachmentObj;
                    else
                        attachmentContent = (new UTF8Encoding()).GetBytes(Convert.ToString(attachmentObj));

                    MemoryStream ms= new MemoryStream(attachmentContent);
                    Attachment attach = new Attachment(ms, GetName(attachment));

                    email.Attachments = new ArrayList(new Attachment[] { attach });
                }

                SystemConfiguration sc = new SystemConfiguration();
                email.Host = sc.GetEmailServerHost();
                email.Port = sc.GetEmailServerPort();

                string username = sc.GetEmailServerUserID();
                // Credentials are set only when configured with non-blank values; otherwise the
                // helper's own defaults stay in place.
                if (username != null && !username.Trim().Equals(""))
                    email.UserName = username;
                string password = sc.GetEmailServerPassword();
                if (password != null && !password.Trim().Equals(""))
                    email.Password = password;
                email.Sender = sc.GetEmailServerFrom();
                email.Send();

                OutputParameter.ParameterValue = email.ErrorMessage;

                // A non-empty ErrorMessage is logged as a fault but does not stop the component,
                // and the text is still returned as the output value.
                if(email.ErrorMessage.Trim() == string.Empty)
                    WriteLog("The email process is done.");
                else
                    WriteFault("There is a problem in email process.", email.ErrorMessage);

                return OutputParameter;

            }
            catch (Exception ex)
            {
                WriteFault("There is a problem in email process.", ex);
                throw ex;
            }
            
        }
    }
}
