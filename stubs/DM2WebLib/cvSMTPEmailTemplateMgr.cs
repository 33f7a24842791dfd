// Stand-in for the native SMTP template mailer (cvSMTPEmailTemplateMgr): each mail is written as a file to the folder the settings name (MailFolder).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DM2WebLib
{
    public class cvSMTPEmailTemplateMgr
    {
        /// <summary>Writes the template mail of the request (recipients, template id, token values) as an .eml file; errorCode 1 when it names no recipient or cannot be written.</summary>
        public ApiMsg.GenericResp SendEmailTemplateMail(int userId, int localeId, string requestXml)
        {
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp();
            try
            {
                ApiMsg.SendEmailTemplateMailRequest req = XMLHelper.ReadXml(requestXml, new ApiMsg.SendEmailTemplateMailRequest()) as ApiMsg.SendEmailTemplateMailRequest;
                string[] to = req?.toEmails?.Where(e => !string.IsNullOrWhiteSpace(e)).ToArray() ?? new string[0];
                if (to.Length == 0)
                {
                    resp.errorCode = 1;
                    resp.errorMessage = "No recipient";
                    return resp;
                }
                StringBuilder mail = new StringBuilder();
                mail.Append("From: ").Append(dmConf.GetSetting("MailSender", "webconsole@localhost")).Append("\r\n");
                mail.Append("To: ").Append(string.Join(", ", to)).Append("\r\n");
                mail.Append("Subject: Template ").Append(req.templateTypeId).Append("\r\n");
                mail.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
                mail.Append("X-Sender-User-Id: ").Append(userId).Append("\r\nX-Locale-Id: ").Append(localeId).Append("\r\n\r\n");
                foreach (CvEntitiesMsg.NameValue token in req.tokenValues ?? new System.Collections.Generic.List<CvEntitiesMsg.NameValue>())
                    mail.Append(token.name).Append(": ").Append(token.value).Append("\r\n");
                string folder = dmConf.GetFolderSetting("MailFolder", "Mail");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml"), mail.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                resp.errorCode = 1;
                resp.errorMessage = e.Message;
            }
            return resp;
        }
    }
}
