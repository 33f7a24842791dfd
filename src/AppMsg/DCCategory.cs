namespace AppMsg
{
    /// <summary>
    /// Category with an integer id and a name.
    /// </summary>
    public class DCCategory
    {
        public int id;
        public string name;
    }
}
