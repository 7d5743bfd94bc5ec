namespace HotWater
{
    /// <summary>
    /// The document being downloaded and the Wenku settings it is fetched with.
    /// </summary>
    public class DOC_INFO
    {
        public string DOC_TYPE, DOC_NAME, RN, WenKu_URL, INI_SAVE_DIR, macaddr, DATA_URL, DOC_ID, DATA_REGEX, DATA_PAGE_REGEX, resphtml_CN, PDF_SAVE_DIR;
        public string[] jsonTxtStr;
    }
}
