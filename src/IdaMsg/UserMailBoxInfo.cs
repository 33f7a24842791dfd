namespace IdaMsg
{
    public class UserMailBoxInfo
    {
        public string smtpAdrress;
    }
}
