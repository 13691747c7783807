// Stand-in for the node's system settings (Node.Core.Biz.Objects.SystemConfiguration): the mail server,
// read from the host's appSettings.
using System.Configuration;

namespace Node.Core.Biz.Objects
{
    public class SystemConfiguration
    {
        public string GetEmailServerHost()
        {
            return ConfigurationManager.AppSettings["EmailServerHost"];
        }

        public int GetEmailServerPort()
        {
            return int.Parse(ConfigurationManager.AppSettings["EmailServerPort"]);
        }

        public string GetEmailServerUserID()
        {
            return ConfigurationManager.AppSettings["EmailServerUserID"];
        }

        public string GetEmailServerPassword()
        {
            return ConfigurationManager.AppSettings["EmailServerPassword"];
        }

        public string GetEmailServerFrom()
        {
            return ConfigurationManager.AppSettings["EmailServerFrom"];
        }
    }
}
