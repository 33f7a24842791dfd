namespace com.pelvevel.biz.Ediscovery
{
    public partial class EDiscoverySvc
    {
        /// <summary>
        /// Asks the schedule handler to delete the schedule of the entity, as FSArchiverClient's
        /// deleteSchedule does for a client; the entity's type rides in the client's _type_. A
        /// failure is only logged.
        /// </summary>
        private void DeleteSchedule(CvEntitiesMsg.EntityType entityType, int entityId)
        {
            CvEntitiesMsg.ClientEntity entity = new CvEntitiesMsg.ClientEntity() { _type_ = entityType, clientId = entityId };
            ConfigureAnalyticsScheduleEventArgs args = new ConfigureAnalyticsScheduleEventArgs(EventType.ConfigureAnalyticsSchedule, _currentLoggedinUser.userId, entity, 0, null, false, false, true);
            StaticEventUtilities.DcubeEventHandler?.Invoke(this, args);
            if (!args.IsSuccessful && !string.IsNullOrEmpty(args.ErrorMsg))
            {
                _logger.DebugLvl("EDiscoverySvc::DeleteSchedule", 1, $"Failed to delete the schedule of entity [{entityType}:{entityId}]: {args.ErrorMsg}");
            }
        }
    }
}
