/*
 * Maps each TaskManager path to a handler that builds a fresh TaskManager for the signed-in user
 * and forwards the request's fields to the method of the same name. Tasks fills that manager's
 * user entity from the request context's id, name and GUID, and subscribes its five events to
 * TaskManagerEvents before returning it, so any event a route's call raises already has a handler.
 * GetTaskFederatedSearch returns a tuple, which goes through Items before it is answered, and the
 * PerformEDiscoveryRequest route answers null once its call returns. This dictionary is one of the
 * parts that Join merges into Table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using com.pelvevel.biz.Ediscovery;
using CV.WebServer.Services;
using DM2WebDB.CommServ;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>A TaskManager for the signed-in user, its events answered by the management-server stand-in.</summary>
        private static TaskManager Tasks(WebRequestContext context)
        {
            // The user entity copies only id, name and GUID from the context, the same three
            // fields that User in Routes builds, so a field added to one should be added to the
            // other; the second constructor argument is passed as 0.
            TaskManager tasks = new TaskManager(new CvEntitiesMsg.UserEntity { userId = context.User.userId, userName = context.User.userName, userGUID = context.User.userGuid }, 0);
            // A new manager is built for each request, so these subscriptions never build up on a
            // shared instance across requests.
            tasks.SubmitWorkflow += TaskManagerEvents.SubmitWorkflow;
            tasks.SendWorkQueue += TaskManagerEvents.SendWorkQueue;
            tasks.ExportOneDriveFiles += TaskManagerEvents.ExportOneDriveFiles;
            tasks.DeleteOneDriveFiles += TaskManagerEvents.DeleteOneDriveFiles;
            tasks.ShareFile += TaskManagerEvents.ShareFile;
            return tasks;
        }

        /// <summary>A tuple's items as a list the XML encoder can write.</summary>
        private static object[] Items(ITuple tuple) => Enumerable.Range(0, tuple.Length).Select(i => tuple[i]).ToArray();

        /// <summary>
        /// Keys are request paths; a key repeated here or in another part makes the initializer or
        /// Join throw when Table is built. Items turns a tuple result such as (a, b) into the
        /// two-element array [a, b], read by index from 0 up to Length - 1.
        /// </summary>
        private static Dictionary<string, Route> EDiscoveryTasks() => new Dictionary<string, Route>
        {
            { "/TaskManager/ProcessTaskRequest", Route.Of<EDiscoveryTasksProcessRequest>((c, r) => Tasks(c).ProcessTaskRequest(r.request, r.type)) },
            { "/TaskManager/CheckUserPermissionAgainstTask", Route.Of<EDiscoveryTasksTaskIdRequest>((c, r) => Tasks(c).CheckUserPermissionAgainstTask(r.userId, r.taskId)) },
            { "/TaskManager/GetTaskOwnerId", Route.Of<EDiscoveryTasksTaskIdRequest>((c, r) => Tasks(c).GetTaskOwnerId(r.taskId)) },
            { "/TaskManager/GetTaskFederatedSearch", Route.Of<EDiscoveryTasksTaskIdRequest>((c, r) => Items(Tasks(c).GetTaskFederatedSearch(r.taskId))) },
            { "/TaskManager/DeleteTask", Route.Of<EDiscoveryTasksTaskRequest>((c, r) => Tasks(c).DeleteTask(r.taskId)) },
            { "/TaskManager/UpdateTask", Route.Of<EDiscoveryTasksTaskRequest>((c, r) => Tasks(c).UpdateTask(r.taskId, r.request)) },
            { "/TaskManager/UpdateDocuments", Route.Of<EDiscoveryTasksDatasourceRequest>((c, r) => Tasks(c).UpdateDocuments(r.datasourceId, r.request)) },
            { "/TaskManager/ExportByTaskId", Route.Of<EDiscoveryTasksTaskRequest>((c, r) => Tasks(c).ExportByTaskId(r.taskId)) },
            { "/TaskManager/DeleteByTaskId", Route.Of<EDiscoveryTasksTaskRequest>((c, r) => Tasks(c).DeleteByTaskId(r.taskId)) },
            { "/TaskManager/InvokeWorkflow", Route.Of<EDiscoveryTasksTaskRequest>((c, r) => Tasks(c).InvokeWorkflow(r.taskId, r.extraCopyKey)) },
            { "/TaskManager/PerformEDiscoveryRequest", Route.Of<AppMsg.EDiscoveryActionReq>((c, r) => { Tasks(c).PerformEDiscoveryRequest(r); return null; }) },
            { "/TaskManager/ProceedByTaskId", Route.Of<EDiscoveryTasksTaskIdRequest>((c, r) => Tasks(c).ProceedByTaskId(r.taskId)) },
            { "/TaskManager/PerformEDiscoveryActionLaunchTask", Route.Of<AppMsg.EDiscoveryActionReq>((c, r) => Tasks(c).PerformEDiscoveryActionLaunchTask(r)) },
            { "/TaskManager/PerformEDiscoveryAction", Route.Of<AppMsg.EDiscoveryActionReq>((c, r) => Tasks(c).PerformEDiscoveryAction(r)) },
            { "/TaskManager/GetBulkJobOperationStatus", Route.Of<EDiscoveryTasksDatasourceRequest>((c, r) => Tasks(c).GetBulkJobOperationStatus(r.datasourceId)) },
            { "/TaskManager/GetData", Route.Of<EDiscoveryTasksGetDataRequest>((c, r) => Tasks(c).GetData(r.datasourceId, r.queryParams)) },
        };
    }
}
