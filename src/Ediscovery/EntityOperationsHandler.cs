using System;
using CvEntitiesMsg;
using static DM2WebDB.sea.dbSearchHandler;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Event Arguments for delete user callback
    /// </summary>
    /// 
    public class UserDeleteEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the user to delete and the user or group that takes over ownership. Either
        /// replacement may be null, because nothing here checks them.
        /// </summary>
        public UserEntity ToBeDeletedUser { get; private set; }
        public UserEntity NewUser { get; private set; }
        public UserGroupEntity NewUserGroup { get; private set; }

        /// <summary>
        /// Current User id. Required to replace associations if any or to delete the ownership
        /// </summary>
        public int CurrentUserId { get; private set; }
        public int LocaleId { get; private set; }

        /// <summary>
        /// This is the result of the user callback
        /// </summary>
        public string DeleteResponse { get; set; }

        /// <summary>
        /// The userId parameter becomes CurrentUserId, the acting user, not the user being deleted.
        /// </summary>
        public UserDeleteEventArgs(UserEntity user, UserEntity newUser, UserGroupEntity newUserGroup, int userId, int localeId)
        {
            ToBeDeletedUser = user;
            NewUser = newUser;
            NewUserGroup = newUserGroup;
            CurrentUserId = userId;
            LocaleId = localeId;
        }
    }
    /// <summary>
    /// Event arguments to create an entity
    /// </summary>
    public abstract class CreateEntityEventArgs : EventArgs
    {
        /// <summary>
        /// Request to create an entity. This is an XML representation.
        /// </summary>
        public string CreateReqXml { get; private set; }
        /// <summary>
		/// UserId of the entity logged into the CommServe
		/// </summary>
        public int UserId { get; private set; }
        /// <summary>
        /// Locale of the user logged into the CommServe
        /// </summary>
        public int LocaleId { get; private set; }
        /// <summary>
        ///  This can store the Force flag since CreateReqXML wont contain this property
        /// </summary>
        public string ForceDelete { get; private set; }
        /// <summary>
        /// Create response is an XML representation
        /// </summary>
        public string CreateResponse { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        public CreateEntityEventArgs(string xmlRequest, int userId, int localeId)
        {
            CreateReqXml = xmlRequest;
            UserId = userId;
            LocaleId = localeId;
        }
    }
    /// <summary>
    /// Event Arguments for createing subclient
    /// </summary>
    public class CreateSubclientEventArgs : CreateEntityEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        public CreateSubclientEventArgs(string xmlRequest, int userId, int localeId)
            : base(xmlRequest, userId, localeId)
        {
        }
    }
    /// <summary>
    /// Event Arguments for deleting subclient
    /// </summary>
    public class DeleteSubclientEventArgs : EventArgs
    {
        /// <summary>
        /// Associations required to delete the subclient
        /// </summary>
        public AppMsg.Associations Associations { get; private set; }
        /// <summary>
        /// UserId of the entity logged into the CommServe
        /// </summary>
        public int UserId { get; private set; }
        /// <summary>
        /// Locale of the user logged into the CommServe
        /// </summary>
        public int LocaleId { get; private set; }
        /// <summary>
        ///  This can store the Force flag since CreateReqXML wont contain this property
        /// </summary>
        public string ForceDelete { get; private set; }

        /// <summary>
        /// Set by the handler. It stays null if nothing handles the event.
        /// </summary>
        public string DeleteResponse { get; set; }

        /// <summary>
        /// ForceDelete is never set here, so it is always null for this event.
        /// </summary>
        public DeleteSubclientEventArgs(AppMsg.Associations associations, int userId, int localeId)
        {
            Associations = associations;
            UserId = userId;
            LocaleId = localeId;
        }
    }

    /// <summary>
    /// Event arguments to create a backupset
    /// </summary>
    public class CreateBackupSetEventArgs : CreateEntityEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlRequest"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        public CreateBackupSetEventArgs(string xmlRequest, int userId, int localeId)
            : base(xmlRequest, userId, localeId)
        {
           
        }
    }

   
}
