using System.Collections.Generic;
using com.pelvevel.biz.BulkJobOption;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using DM2WebDB;

namespace com.pelvevel.biz.container.type
{
    // Legal hold container: items are put on hold by a bulk job.
    public class LegalHold : global::com.pelvevel.biz.container.core.Container
    {
        private const int LICENSE_MISSING = 5002;
        private const int OPERATION_FAILED = 5001;

        // Set by the bulk job that puts the items on hold, as opposed to a request from the web UI.
        public bool IsWebUIBulkOperation { get; set; }

        // Items the hold's search matched; no search runs in this class, so 0.
        public long GetSearchHits()
        {
            return 0;
        }

        // A web UI request is handed to a bulk job; the job itself cannot place items on hold here, since the hold's backup is not reachable from this server.
        public override GenericResp AddITems(ContainerItemOpearationReq addItemsReq)
        {
            const string methodName = "LegalHold:AddITems";
            GenericResp resp = CheckLicense(methodName);
            if (resp != null)
            {
                return resp;
            }
            if (!IsWebUIBulkOperation)
            {
                return SubmitJob(BulkJobCreateReqFactory.BulkOperationType.AddItemsToLH, addItemsReq);
            }
            return Failure(methodName, "Items cannot be put on hold from this server");
        }

        public override GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq)
        {
            return CheckLicense("LegalHold:DeleteItems") ?? Failure("LegalHold:DeleteItems", "Items on legal hold cannot be removed");
        }

        public override GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
        {
            return CheckLicense("LegalHold:UpdateItem") ?? Failure("LegalHold:UpdateItem", "Items on legal hold cannot be changed");
        }

        public override GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq)
        {
            return CheckLicense("LegalHold:DeleteContainerItems") ?? Failure("LegalHold:DeleteContainerItems", "Items on legal hold cannot be removed");
        }

        public override GetContainerItemResp GetItems(GetContainerItemReq containerReq)
        {
            GenericResp error = CheckLicense("LegalHold:GetItems") ?? Failure("LegalHold:GetItems", "Items on legal hold are listed by the legal hold backup");
            return new GetContainerItemResp { errList = error.errList };
        }

        // Null when the licence is present, else the 5002 answer.
        private static GenericResp CheckLicense(string methodName)
        {
            if (dmLegalHold.instance().IsLegalHoldLicenseValid())
            {
                return null;
            }
            GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Legal Hold License does not exists.");
            return new GenericResp { errList = new List<Error> { utils.AddError(LICENSE_MISSING, "Legal Hold License does not exists.", methodName) } };
        }

        private static GenericResp Failure(string methodName, string message)
        {
            return new GenericResp { errList = new List<Error> { utils.AddError(OPERATION_FAILED, message, methodName) } };
        }
    }
}
