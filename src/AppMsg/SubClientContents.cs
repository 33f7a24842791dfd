/*
 * Describes one subclient content entry: a path, an exclude path and SharePoint or cloud connector
 * content.
 */
namespace AppMsg
{
    public class SubClientContents
    {
        public string path;
        public string excludePath;
        public SharePointContents sharepointContents;
        public CloudConnectorContent cloudconnectorContent;
    }
}
