using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DataServiceResp
    {
        public bool annotationManagement;
        public List<CustomPrefValue> customPrefList;
        public List<Error> errList;
        public List<AppTypeInfo> listOfAppTypes;
        public List<CIServer> listOfCIServer;
        public List<ClientItem> listOfClient;
        public List<ContainerItem> listofContainerItems;
        public List<global::AppMsg.ContentEntity> listOfContentEntity;
        public List<MBUserDelegateMap> listOfDelegates;
        public List<string> listOfParameters;
        public int oemId;
        public DataServiceReq request;
        public List<global::DM2ContentIndexingDataContract.UserPreferenceValue> userPreferences;
    }
}
