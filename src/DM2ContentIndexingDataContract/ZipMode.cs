namespace DM2ContentIndexingDataContract
{
    public enum ZipMode
    {
        AppendZip,
        PlainXML,
        RX_EDRM_ZIP,
        USER,
        VIEW_EDRM,
        ViewOnly,
        Zip,
        ZipRestore,
        ZipTxt
    }
}
