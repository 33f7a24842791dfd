using System.Collections.Generic;

namespace ApiMsg
{
    /// <summary>
    /// Request naming a template by integer id, with recipient address strings and name-value
    /// tokens.
    /// </summary>
    public class SendEmailTemplateMailRequest
    {
        public int templateTypeId;
        public List<string> toEmails;
        public List<CvEntitiesMsg.NameValue> tokenValues;
    }
}
