/*
 * Declares one member, CV_CLOUDDB, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum PelveVelClouds
    {
        CV_CLOUDDB
    }
}
