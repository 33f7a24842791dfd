namespace com.pelvevel.biz.common
{
    /// <summary>
    /// GenericUtils.DeepClone copies with BinaryFormatter, which .NET runs only where the application allows it:
    /// the library allows it when it is loaded.
    /// </summary>
    internal static class BinaryFormatterSwitch
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Allow() => System.AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
    }
}
