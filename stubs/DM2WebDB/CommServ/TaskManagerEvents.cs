// Stand-in for the management server's answers to TaskManager's events (workflow jobs, work-queue items, file shares; OneDrive is out of reach).
using System;
using System.Collections.Generic;
using com.pelvevel.biz.Ediscovery;

namespace DM2WebDB.CommServ
{
    public static class TaskManagerEvents
    {
        /// <summary>A known workflow gets a job with the next job id (its input kept on the job row); an unknown one fails.</summary>
        public static void SubmitWorkflow(object sender, WorkflowEventArgs args)
        {
            int clientId, workflowId;
            new dmWorkflow().GetWorkflowDetails(args.WorkflowName, out clientId, out workflowId);
            if (workflowId <= 0)
            {
                args.ErrorCode = 2;
                args.ErrorMessage = "No workflow " + args.WorkflowName;
                args.EventResult = false;
                return;
            }
            args.JobId = dmJob.SubmitJob(args.UserId, 0, args.WorkflowName);
            WebDbStore.Update("job", new object[] { "job_id", args.JobId }, "clientId", clientId, "workflowId", workflowId, "workflowInput", args.WorkflowInput);
        }

        /// <summary>Stores the work-queue item for its client (or client group); fails for a client the stand-in does not know.</summary>
        public static void SendWorkQueue(object sender, WorkQueueEventArgs args)
        {
            args.EventResult = WebDbStore.Find("client", "id", args.ClientId) != null || (args.ClientGroupId > 0 && WebDbStore.Find("clientGroupMember", "clientGroupId", args.ClientGroupId) != null);
            if (args.EventResult)
                WebDbStore.Insert("workQueue", "clientId", args.ClientId, "clientGroupId", args.ClientGroupId, "token", args.WorkToken.ToString(), "xml", args.WQReqXML, "sentInfo", args.SentInfo);
        }

        /// <summary>OneDrive cannot be reached here: no file is exported.</summary>
        public static void ExportOneDriveFiles(object sender, ExportOneDriveFilesEventArgs args)
        {
            args.DownloadRetList = new List<string>();
        }

        /// <summary>OneDrive cannot be reached here: every file is answered as not deleted.</summary>
        public static void DeleteOneDriveFiles(object sender, DeleteOneDriveFilesEventArgs args)
        {
            args.RetList = new List<com.pelvevel.biz.sea.WorkflowFile>(args.FileList ?? new List<com.pelvevel.biz.sea.WorkflowFile>());
        }

        /// <summary>Keeps a share of the file for its user and requester (fileShare rows) and answers its browse URL; a request without a file or user fails.</summary>
        public static void ShareFile(object sender, ShareDataEventArgs args)
        {
            AppMsg.CreateShareFolderReq req = args.ShareFileReq;
            if (string.IsNullOrEmpty(req?.path) || string.IsNullOrEmpty(req.user?.userName))
            {
                args.ShareFileResp = new AppMsg.SharedFoldersResp { resp = new AppMsg.GenericResp { errorCode = 2, errorMessage = "No file or user to share with" } };
                return;
            }
            string shareId = Guid.NewGuid().ToString("N");
            WebDbStore.Insert("fileShare", "shareId", shareId, "clientId", req.clientId, "path", req.path, "userName", req.user.userName, "email", req.requestorEmailId);
            args.ShareFileResp = new AppMsg.SharedFoldersResp
            {
                resp = new AppMsg.GenericResp(),
                shareInfo = new AppMsg.ShareInfo { browseInfo = new AppMsg.ShareBrowseInfo { emailInfo = new AppMsg.ShareEmailInfo { browseUrl = "/share/" + shareId } } }
            };
        }
    }
}
