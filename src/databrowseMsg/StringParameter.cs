namespace databrowseMsg
{
    public class StringParameter
    {
        public string name;
        public int count, minCount;
    }
}
