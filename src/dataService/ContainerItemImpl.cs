/*
 * Fetches the Exchange mailbox containers for the given user from ContainerManagement and appends
 * each one to resp.listofContainerItems as a ContainerItem holding its GUID and full name. Any
 * exception becomes a single CONTAINER_ITEM_IMPL_ERROR entry in resp.errList instead of a throw.
 * Items added before the failure stay in the list.
 */
using System;
using DM2ContentIndexingMsg;
using System.Diagnostics;
using System.Collections.Generic;
using com.pelvevel.biz.container;
using com.pelvevel.biz.search;
using DM2ContentIndexingDataContract;
using Container = DM2ContentIndexingDataContract.Container;
using DM2EntityType = DM2ContentIndexingDataContract.DM2EntityType;
using Error = DM2ContentIndexingMsg.Error;
using GetContainersResp = DM2ContentIndexingDataContract.GetContainersResp;

namespace com.pelvevel.biz.dataService
{
    public class ContainerItemImpl : IDataService 
    {
        void IDataService.execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.listofContainerItems == null)
                resp.listofContainerItems = new List<ContainerItem>();

            PopulateContainers(ref resp, ccn,userGUID);
        }
        
        public void refresh()
        {
        }
        private void PopulateContainers(ref DataServiceResp resp, int ccn,string userGUID)
        {
            try
            {
                GetContainersReq getContainersReq = new GetContainersReq();
                getContainersReq.userGuid = userGUID;
                // The entity type is fixed, so only Exchange mailbox containers are requested.
                getContainersReq.entityType = DM2EntityType.EXCHANGE_MAILBOX;

                ContainerManagement containerManagement = new ContainerManagement();
                GetContainersResp serviceResp =  containerManagement.getContainers(getContainersReq);

                // A null response or a null container list adds nothing and records no error.
                if (serviceResp != null && serviceResp.containers != null)
                {
                    foreach (Container container in serviceResp.containers)
                    {
                        ContainerItem containerItemObj = new ContainerItem();
                        containerItemObj.ContainerID = container.containerGuid; 
                        containerItemObj.ContainerName = container.containerFullName; 
                        resp.listofContainerItems.Add(containerItemObj);
                    }
                }
            }
            catch (Exception e)
            {
                //create Error Obj
                Error errorObj = new Error();
                // Only the stack trace is stored, not the exception message.
                errorObj.errLogMessage = e.StackTrace;
                errorObj.errorCode = (int)ServerErrorCodes.CONTAINER_ITEM_IMPL_ERROR;
                resp.errList.Add(errorObj);
            }
        }
    }
}
