// Stand-in for the node's mail helper (Node.Lib.Utility.Email), on System.Net.Mail.SmtpClient.
using System;
using System.Collections;
using System.Net;
using System.Net.Mail;

namespace Node.Lib.Utility
{
    public class Email
    {
        public ArrayList ToList { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public ArrayList Attachments { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Sender { get; set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Sends one message. A failure is not thrown: its text goes into ErrorMessage, which is
        /// "" after a good send.
        /// </summary>
        public void Send()
        {
            try
            {
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient(Host, Port))
                {
                    message.From = new MailAddress(Sender);
                    foreach (string to in ToList)
                    {
                        if (to.Trim() != "")
                            message.To.Add(to.Trim());
                    }
                    message.Subject = Subject;
                    message.Body = Body;
                    if (Attachments != null)
                    {
                        foreach (Attachment attachment in Attachments)
                            message.Attachments.Add(attachment);
                    }
                    if (!string.IsNullOrEmpty(UserName))
                        client.Credentials = new NetworkCredential(UserName, Password);
                    client.Send(message);
                }
                ErrorMessage = "";
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message + (ex.InnerException == null ? "" : " " + ex.InnerException.Message);
            }
        }
    }
}
