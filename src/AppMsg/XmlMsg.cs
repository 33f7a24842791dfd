namespace AppMsg
{
    public abstract class XmlMsg
    {
        public string EncodeWrapper()
        {
            return DM2WebLib.XMLEncoder.encode(this);
        }
    }
}
