/*
 * Internal contract to update a client from collection information in create mode or otherwise,
 * create a schedule for a data source under a pseudo client id, reset a subclient's core
 * association, and delete a schedule. The ids are passed as strings.
 */
using System.Data.SqlClient;
using CvRTCClient;
using System;
using System.Security.AccessControl;
using System.Web;
using System.Security.Cryptography;


namespace com.pelvevel.biz.sea
{
    using AppMsg;
    using ApiMsg;
    using DM2ContentIndexingMsg;
    using CvEntitiesMsg;
    using System.Net.Http;

    interface IDataCubeClient
    {
        GetCollectionsResp updateClient(GetCollectionsResp collectionInformation, bool createMode);
        bool createSchedule(DCubeDataContract.DataSourceInfo info, SESchedule schedule, string pseudoClientId);
        bool resetSubclientToCoreAssociation(String subclientId);
        bool deleteSchedule(String pseudoClientId);
    }
}
