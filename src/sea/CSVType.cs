/*
 * Validates and serializes CSV posts for the index update handler. It handles two input forms.
 * With postTypeCSVString, the raw csvString is sent unchanged. With postTypeCSVData, the header
 * and each row are turned into one line by SEACommonUtils.GetLine, using a comma delimiter and a
 * double-quote qualifier. getAdditionalUrlParams adds the datasource filter and the common literal
 * and commit parameters before producing the query string.
 */
using DM2ContentIndexingMsg;
using System.Linq;
using System.Collections.Specialized;
using com.pelvevel.biz.sea.DCubeDataContract;
using System.Text;
using DM2WebLib.Utils;
using static com.pelvevel.biz.common.utils;

namespace com.pelvevel.biz.sea
{
    public class CSVType : BasePostType
    {
        /// <summary>
        /// Delimiter and qualifier are used only for the structured postTypeCSVData form; a raw CSV
        /// string is never reformatted.
        /// </summary>
        private const string DEFAULT_DELIMITER = ",";
        private const string DEFAULT_QUALIFIER = "\"";

        public CSVType(SEPostData postData, NameValueCollection inputQueryParams, DataSourceInfo dsInfo)
            : base(postData, inputQueryParams, dsInfo)
        {

        }

        public override bool validate(ref Error error)
        {
            // Checks run in a fixed order and only the first failure is reported: null data
            // (1001), wrong type (10774), no data (10771), missing header (10775), then row width
            // mismatch (10776).
            string location = "CSVType:validate";
            bool retStatus = false;

            if (postData == null)
            {
                error = AddMsgError(1001, "Input post data object is emtpy", location);
            }
            else if (postData.postType != SEPostType.postTypeCSVData &&
                postData.postType != SEPostType.postTypeCSVString)
            {
                error = AddMsgError(10774, "Invalid postType :" + postData.postType.ToString(), location);
            }
            else if (postData.csvData == null ||
                (postData.postType == SEPostType.postTypeCSVData && (postData.csvData.values == null || !postData.csvData.values.Any())) ||
                (postData.postType == SEPostType.postTypeCSVString && string.IsNullOrWhiteSpace(postData.csvData.csvString)))
            {
                error = AddMsgError(10771, "No data to process for posttype : " + postData.postType.ToString(), location);
            }
            else if (postData.postType == SEPostType.postTypeCSVData &&
                (postData.csvData.header == null || !postData.csvData.header.Any()))
            {
                error = AddMsgError(10775, "Header information not provided", location);
            }
            else
            {
                /*
                 * It will be a mismatch if the number of data points in all the rows is not same as header information
                 * This is not applicable for CSVString post type
                 */
                if (postData.postType == SEPostType.postTypeCSVData &&
                postData.csvData.values.Any(x=>x.data == null || !(x.data.Count == postData.csvData.header.Count)))
                {
                    error = AddMsgError(10776, "There is mismatch count between header and data provided. Header count : "
                        + postData.csvData.header.Count.ToString(), location);
                }
                else
                {
                    retStatus = true;
                }                
            }

            return retStatus;
        }

        /// <summary>
        /// return update handler
        /// </summary>
        public override string getHandlerName()
        {
            return "/" + "update";
        }

        public override string getContentType()
        {
            //value itself
            return "application/csv";
        }

        public override string getAdditionalUrlParams()
        {
            //Set Datasource Filter for document
            if (dsInfo.dataSourceId > 0)
            {
                // Reached only when dataSourceId is above zero; an id of zero or less adds no
                // fm.ds filter.
                outputQueryParams.Add("fm.ds", dsInfo.dataSourceId.ToString());
            }

            this.PopulateCommonQueryComponent();

            //Generate the URl
            return DM2WebLib.HttpUtil.ToQueryString(outputQueryParams);
        }

        public override string getPostDataString()
        {
            StringBuilder sb = new StringBuilder();
            // The string form is appended as given, with no line break added. In the structured
            // form every line, the header included, ends with Environment.NewLine through
            // AppendLine.
            if(postData.postType == SEPostType.postTypeCSVString)
            {
                sb.Append(postData.csvData.csvString);
            }
            else
            {
                sb.AppendLine(SEACommonUtils.GetLine(postData.csvData.header, DEFAULT_DELIMITER, DEFAULT_QUALIFIER, postData.csvData.alwaysEncapsulate));
                foreach (var data in postData.csvData.values)
                {
                    sb.AppendLine(SEACommonUtils.GetLine(data.data, DEFAULT_DELIMITER, DEFAULT_QUALIFIER, postData.csvData.alwaysEncapsulate));
                }
            }
            
            return sb.ToString();
        }
    }
}
