namespace com.pelvevel.biz.common
{
    public static class ProcessConstants
    {
        // Value of an id no one has set yet.
        public const int INITIALIZED_INT = -1;
    }
}
