/*
 * Holds the data for one power restore result: two search path requests, one for the result item
 * and one for the restored item, plus the indexing result items and the CommCell information. Each
 * property only gets and sets its backing field, with no checks.
 */
namespace com.pelvevel.biz.restore
{
   public class ResultItemData
    {
        private CVGuiMsg.InsertPowerRstSearchPathReq pRstReqItemField;

        private CVGuiMsg.InsertPowerRstSearchPathReq pRstReqRestoreItemField;

        private DM2ContentIndexingDataContract.GResultItems resultItemsField;

        private DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo commCellInfo;

       /// <summary>
       /// Paired with PowerRestoredItemPathRequest; the two keep separate request objects in
       /// separate fields, so setting one leaves the other unchanged.
       /// </summary>
       public CVGuiMsg.InsertPowerRstSearchPathReq PowerResultItemPathRequest {
            get {
                return this.pRstReqItemField;
            }
            set {
                this.pRstReqItemField = value;
            }
        }

        public  CVGuiMsg.InsertPowerRstSearchPathReq PowerRestoredItemPathRequest
        {
            get
            {
                return this.pRstReqRestoreItemField;
            }
            set
            {
                this.pRstReqRestoreItemField = value;
            }
        }


        public DM2ContentIndexingDataContract.GResultItems ResultItems {
            get {
                return this.resultItemsField;
            }
            set {
                this.resultItemsField = value;
            }
        }


        public DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo CommCellInfo {
            get {
                return this.commCellInfo;
            }
            set {
                this.commCellInfo = value;
            }
        }
}
}
