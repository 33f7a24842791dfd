/*
 * Event argument types for Datacube operations. A base class holds the event type and the acting
 * user's id, fixed at construction, plus a success flag and an error message that stay open for
 * whoever handles the event. Each derived class adds the inputs passed to its constructor, mostly
 * behind private setters, and public properties such as Response, Status or DeleteResponse for the
 * handler to fill. A static holder keeps one shared handler reference and a lock object beside it.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;

namespace com.pelvevel.biz.Ediscovery
{
    public class DatacubeEventArgs: EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Set only by the constructor; it tells a handler which operation this event carries.
        /// </summary>
        public EventType Type { get; private set; }

        public int CurrentUserId { get; private set; }

        /// <summary>
        /// Starts false, as bool defaults do, until a handler sets it; ErrorMsg stays null unless a
        /// handler assigns it.
        /// </summary>
        public bool IsSuccessful { get; set; }

        public string ErrorMsg { get; set; }

        #endregion

        #region Constructor

        public DatacubeEventArgs(EventType eventType, int userId)
        {
            Type = eventType;
            CurrentUserId = userId;
        }

        #endregion
    }

    public class ConfigureNewDataSourceEventArgs : DatacubeEventArgs
    {
        #region Public Properties
        public TMMsgMsg.ConfigureArchivingDataSourceRequest Request { get; private set; }

        /// <summary>
        /// Starts null; the request is fixed at construction, but the response is left for the
        /// handler to assign.
        /// </summary>
        public TMMsgMsg.ConfigureArchivingDataSourceResponse Response { get; set; }

        #endregion

        #region Constructor

        public ConfigureNewDataSourceEventArgs(EventType eventType, int userId, TMMsgMsg.ConfigureArchivingDataSourceRequest req) :
             base(eventType, userId)
        {
            Request = req;
        }

        #endregion
    }

    public class SetArchivingPropertiesEventArgs : DatacubeEventArgs
    {
        #region Public Properties
        public AppMsg.SetArchivingPropertiesRequest Request { get; private set; }

        public AppMsg.SetArchivingPropertiesResponse Response { get; set; }
        
        #endregion

        #region Constructor

        public SetArchivingPropertiesEventArgs(EventType eventType, int userId, AppMsg.SetArchivingPropertiesRequest req) : base(eventType, userId)
        {
            Request = req;
        }

        #endregion
    }


    public class ConfigureAnalyticsScheduleEventArgs : DatacubeEventArgs
    {
        #region Public Properties
        public CvEntitiesMsg.ClientEntity DsClient { get; private set; }

        public int NMAClientId { get; private set; }

        public TMMsgMsg.Pattern JobSchedule { get; private set; }

        public bool RunJobNow { get; private set; }

        public AppMsg.GenericResp Status { get; set; }

        /// <summary>
        /// Unlike the other constructor inputs, Disable and DeleteSchedule have public setters, so
        /// they can change after the event is built.
        /// </summary>
        public bool Disable { get; set; }

        public bool DeleteSchedule { get; set; }

        #endregion

        #region Constructor

        public ConfigureAnalyticsScheduleEventArgs(EventType eventType,
                                                    int userId,
                                                    CvEntitiesMsg.ClientEntity dsClient,
                                                    int nMAClientId,
                                                    TMMsgMsg.Pattern jobSchedule,
                                                    bool disable,
                                                    bool runJobNow,
                                                    bool deleteSchedule) : base(eventType, userId)
        {
            DsClient = dsClient;
            NMAClientId = nMAClientId;
            JobSchedule = jobSchedule;
            RunJobNow = runJobNow;
            Disable = disable;
            DeleteSchedule = deleteSchedule;
        }

        #endregion
    }

    public class ResetSubclientToCoreAssociationEventArgs : DatacubeEventArgs
    {
        #region Public Properties
        public int SubClientId { get; private set; }

        #endregion

        #region Constructor
        public ResetSubclientToCoreAssociationEventArgs(EventType eventType, int userId, int subclientId)
                    : base(eventType, userId)
        {
            SubClientId = subclientId;
        }

        #endregion
    }

    public class ClientDeleteEventArgs: DatacubeEventArgs
    {
        #region Public Properties

        public AppMsg.Associations Associations { get; private set; }

        /// <summary>
        /// Receives the same value that is passed to the base class as CurrentUserId, so the two
        /// properties hold the same number.
        /// </summary>
        public int UserId { get; private set; }

        public int LocaleId { get; private set; }

        public bool ForceDelete { get; private set; }

        public string DeleteResponse { get; set; }

        #endregion

        #region Constructor

        public ClientDeleteEventArgs(EventType eventType, int clientId, int userId, int localeId, bool forceDelete)
             :base (eventType, userId)
        {
            // The client id itself is not kept; only the associations object built from it is
            // stored.
            Associations = GetAssociations(clientId);
            UserId = userId;
            LocaleId = localeId;
            ForceDelete = forceDelete;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Wraps the id in a one-element entity list typed as a client; for example, clientId 7
        /// gives an entity list holding just {clientId 7, type client}.
        /// </summary>
        private AppMsg.Associations GetAssociations(int clientId)
        {
            CvEntitiesMsg.GenericEntity entity = new CvEntitiesMsg.GenericEntity()
            {
                clientId = clientId,
                _type_ = CvEntitiesMsg.EntityType.client
            };

            return new AppMsg.Associations()
            {
                entity = new System.Collections.Generic.List<CvEntitiesMsg.GenericEntity>() { entity }
            };
        }
        #endregion
    }

    public class StaticEventUtilities
    {
        /// <summary>
        /// Static, so one handler reference is shared by all code in the process and starts null;
        /// LockDcubeEventHandler is a separate object that lock statements can use to guard reads
        /// and writes of it.
        /// </summary>
        public static DatacubeEventHandler DcubeEventHandler = null;
        public static object LockDcubeEventHandler = new object();
    }

}
