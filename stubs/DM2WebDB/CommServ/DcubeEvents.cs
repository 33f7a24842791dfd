// Stand-in for the management server's answers to the data-cube events (StaticEventUtilities.DcubeEventHandler),
// which the start subscribes: pseudo clients, archiving properties, analytics schedules, subclient-to-core resets
// and client deletion, kept in the stand-in's tables.
using System;
using com.pelvevel.biz.Ediscovery;

namespace DM2WebDB.CommServ
{
    public static class DcubeEvents
    {
        public static void Handle(object sender, DatacubeEventArgs args)
        {
            switch (args)
            {
                case ConfigureNewDataSourceEventArgs create:
                    string name = create.Request?.dataSource?.client?.clientName;
                    if (string.IsNullOrEmpty(name) || WebDbStore.Find("client", "name", name) != null)
                    {
                        args.ErrorMsg = string.IsNullOrEmpty(name) ? "No client name" : "Client " + name + " exists";
                        break;
                    }
                    int clientId = WebDbStore.NewId("client", "id");
                    WebDbStore.Insert("client", "id", clientId, "name", name, "hostName", create.Request.dataSource.accessNode?.clientName ?? "127.0.0.1",
                        "guid", Guid.NewGuid().ToString().ToUpperInvariant(), "commCellNumber", 1, "description", create.Request.dataSource.description);
                    create.Response = new TMMsgMsg.ConfigureArchivingDataSourceResponse { errorResp = new AppMsg.GenericResp(), dataSource = new CvEntitiesMsg.ClientEntity { clientId = clientId, clientName = name } };
                    break;
                case SetArchivingPropertiesEventArgs set:
                    if (WebDbStore.Update("client", new object[] { "id", set.Request?.archivingDataSource?.client?.clientId ?? 0 }, "description", set.Request?.archivingDataSource?.description) == 0)
                        args.ErrorMsg = "No such client";
                    else
                        set.Response = new AppMsg.SetArchivingPropertiesResponse { errorResp = new AppMsg.GenericResp() };
                    break;
                case ConfigureAnalyticsScheduleEventArgs schedule:
                    WebDbStore.Delete("analyticsSchedule", "clientId", schedule.DsClient.clientId);
                    if (!schedule.DeleteSchedule)
                        WebDbStore.Insert("analyticsSchedule", "clientId", schedule.DsClient.clientId, "nmaClientId", schedule.NMAClientId, "disabled", schedule.Disable ? 1 : 0,
                            "pattern", schedule.JobSchedule == null ? null : WebDbStore.ToXml(schedule.JobSchedule));
                    if (schedule.RunJobNow)
                        WebDbStore.Update("job", new object[] { "job_id", dmJob.SubmitJob(args.CurrentUserId, 0, "DataAnalytics") }, "clientId", schedule.DsClient.clientId);
                    schedule.Status = new AppMsg.GenericResp();
                    break;
                case ResetSubclientToCoreAssociationEventArgs reset:
                    if (WebDbStore.Update("subclient", new object[] { "id", reset.SubClientId }, "coreId", 0) == 0)
                        args.ErrorMsg = "No such subclient";
                    break;
                case ClientDeleteEventArgs delete:
                    int deleted = 0;
                    foreach (CvEntitiesMsg.GenericEntity entity in delete.Associations.entity)
                    {
                        deleted += WebDbStore.Delete("client", "id", entity.clientId);
                        WebDbStore.Delete("setRequest", "subject", "EDiscoveryClientProperties", "key", entity.clientId);
                    }
                    if (deleted == 0)
                        args.ErrorMsg = "No such client";
                    delete.DeleteResponse = WebDbStore.ToXml(new AppMsg.GenericResp { errorCode = deleted == 0 ? 2 : 0, errorMessage = args.ErrorMsg });
                    break;
            }
            args.IsSuccessful = args.ErrorMsg == null;
        }
    }
}
