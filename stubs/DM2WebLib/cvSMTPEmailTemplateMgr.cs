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
            ApiMsg.SendEmailTemplateMailRequest req = XMLHelper.ReadXml(requestXml, new ApiMsg.SendEmailTemplateMailRequest()) as ApiMsg.SendEmailTemplateMailRequest;
            return WriteMail(dmConf.GetSetting("MailSender", "webconsole@localhost"), req?.toEmails, "Template " + req?.templateTypeId, userId, localeId,
                string.Concat((req?.tokenValues ?? new System.Collections.Generic.List<CvEntitiesMsg.NameValue>()).Select(token => token.name + ": " + token.value + "\r\n")));
        }

        /// <summary>Writes a mail (sender, recipients, subject, body) as an .eml file to MailFolder; errorCode 1 when it names no recipient or cannot be written.</summary>
        public static ApiMsg.GenericResp WriteMail(string from, System.Collections.Generic.IEnumerable<string> toEmails, string subject, int userId, int localeId, string body)
        {
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp();
            try
            {
                string[] to = toEmails?.Where(e => !string.IsNullOrWhiteSpace(e)).ToArray() ?? new string[0];
                if (to.Length == 0)
                {
                    resp.errorCode = 1;
                    resp.errorMessage = "No recipient";
                    return resp;
                }
                StringBuilder mail = new StringBuilder();
                mail.Append("From: ").Append(from).Append("\r\n");
                mail.Append("To: ").Append(string.Join(", ", to)).Append("\r\n");
                mail.Append("Subject: ").Append(subject).Append("\r\n");
                mail.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
                mail.Append("X-Sender-User-Id: ").Append(userId).Append("\r\nX-Locale-Id: ").Append(localeId).Append("\r\n\r\n");
                mail.Append(body);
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
