// Stand-in for the management server's alert mailer (com.pelvevel.biz.EmailHandler.EmailMessage): each notification request is written as a file to the folder the settings name (MailFolder).
using System;
using System.IO;
using DM2WebLib;

namespace com.pelvevel.biz.EmailHandler
{
    public static class EmailMessage
    {
        public static void SendAlertsEmailNotification(string requestXml)
        {
            string folder = dmConf.GetFolderSetting("MailFolder", "Mail");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".xml"), requestXml ?? string.Empty);
        }
    }
}
