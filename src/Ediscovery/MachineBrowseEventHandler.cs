/*
 * Delegate for machine browse events, carrying the sender and its event arguments.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public delegate void MachineBrowseEventHandler(object sender, MachineBrowseEventArgs args);
}
