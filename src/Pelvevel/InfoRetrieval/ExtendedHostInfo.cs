/*
 * Copies each of HostInfo's eleven fields into a new object that adds the host's time-zone name.
 */
namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A server with the time zone it runs in.
    /// </summary>
    public class ExtendedHostInfo : HostInfo
    {
        /// <summary>
        /// The constructor leaves this null, so it must be set afterwards.
        /// </summary>
        public string hostTimeZoneName;

        public ExtendedHostInfo(HostInfo host)
        {
            // A null host throws a NullReferenceException here, before any field is copied.
            Name = host.Name;
            ID = host.ID;
            Host = host.Host;
            Port = host.Port;
            URL = host.URL;
            Context = host.Context;
            BaseContext = host.BaseContext;
            IsCloud = host.IsCloud;
            SchemaVersion = host.SchemaVersion;
            // Collections and Params are lists, so the copy shares them with the source HostInfo
            // instead of duplicating them.
            Collections = host.Collections;
            Params = host.Params;
        }
    }
}
