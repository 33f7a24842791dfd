namespace DM2ContentIndexingDataContract
{
    public enum ZipMode
    {
        AppendZip,
        PlainXML,
        RX_EDRM_ZIP,
        // The EDRM export's USER mode appends to the download's package (ExportHandler.transmitFile
        // hands it as the cab); viewEDRMXml's ViewOnly views the pages as VIEW_EDRM does; the XML
        // download's Zip packs the listed pages as ZipTxt. The members after them keep their values.
        USER = AppendZip,
        VIEW_EDRM = RX_EDRM_ZIP + 2,
        ViewOnly = VIEW_EDRM,
        Zip = VIEW_EDRM + 2,
        ZipRestore,
        ZipTxt = Zip
    }
}
