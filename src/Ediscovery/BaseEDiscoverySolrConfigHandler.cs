/*
 * Builds the Solr update processor chain settings for a data source type. CreateInstance maps each
 * SEDSType to a processor, and GetConfigProcessor returns either a JSON array of factory and name
 * pairs or null when the type adds no custom processors. No shown implementation reads the
 * enableProcessor argument.
 */
using System;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    public abstract class BaseEDiscoverySolrConfigProcessor
    {
        /// <summary>
        /// Keys written into every processor entry produced by the subclasses.
        /// </summary>
        public const String FACTORY = "factory";
        public const String NAME = "name";

        /// <summary>
        /// File, SharePoint and OneDrive share one processor, as do the three JDBC database types
        /// and the two Exchange types. Any other type throws NotImplementedException, so callers
        /// must pass only a listed type.
        /// </summary>
        public static BaseEDiscoverySolrConfigProcessor CreateInstance(DM2ContentIndexingMsg.SEDSType processorType)
        {
            switch (processorType)
            {
                case DM2ContentIndexingMsg.SEDSType.DSFILE:
                case DM2ContentIndexingMsg.SEDSType.DSSHAREPOINT:
                case DM2ContentIndexingMsg.SEDSType.DSONE_DRIVE:
                    return new EDiscoveryFileConfigProcessor();

                case DM2ContentIndexingMsg.SEDSType.DSORACLE:
                case DM2ContentIndexingMsg.SEDSType.DSSQLSERVER:
                case DM2ContentIndexingMsg.SEDSType.DSMYSQL:
                    return new EDiscoveryJDBCSolrConfigProcessor();

                case DM2ContentIndexingMsg.SEDSType.DSEXCHANGEEDSVR:
                case DM2ContentIndexingMsg.SEDSType.DSEXCHANGEMBX:
                    return new EDiscoveryEmailConfigProcessor();

                case DM2ContentIndexingMsg.SEDSType.DSDBANALYTICS:
                    return new EDiscoveryDBAnalyticsSolrConfigProcessor();

             
                default:
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Enable processor steam to apply the custom processors stream to any segment in the SOLR indexing stream
        /// </summary>       
        public abstract string GetConfigProcessor(bool enableProcessor);

    }


    public class EDiscoveryEmailConfigProcessor : BaseEDiscoverySolrConfigProcessor
    {
        /// <summary>
        /// A null result means the email types add nothing to the indexing chain.
        /// </summary>
        public override string GetConfigProcessor(bool enableProcessor)
        {
            //not required as of now
            return null;
        }
    }

    public class EDiscoveryFileConfigProcessor : BaseEDiscoverySolrConfigProcessor
    {
        /// <summary>
        /// A null result means the file-like types add nothing to the indexing chain.
        /// </summary>
        public override string GetConfigProcessor(bool enableProcessor)
        {
            //not required as of now
            return null;
        }
    }

    public class EDiscoveryJDBCSolrConfigProcessor : BaseEDiscoverySolrConfigProcessor
    {

        public const String FACTORYNAME = "com.pelvevel.app.update.CvDataForwarderFactory";
        public const String UPDATEPROCESSOR_FACTORYNAME = "com.pelvevel.app.update.CvUpdateProcessorFactory";
        public const String LOCATION_FACTORY = "dataforwarder";
        public const String UPDATE_PROCESSOR_LOCATION_FACTORY = "CvUpdate";

        /// <summary>
        /// Gives a two-entry array with the update processor first and the data forwarder second,
        /// e.g.
        /// [{"factory":"com.pelvevel.app.update.CvUpdateProcessorFactory","name":"CvUpdate"},{"factory":"com.pelvevel.app.update.CvDataForwarderFactory","name":"dataforwarder"}].
        /// </summary>
        public override string GetConfigProcessor(bool enableProcessor)
        {
            string jsonOutput = null;
            try
            {
                JArray jsonArray = new JArray();
                JObject jsonObject = new JObject();
                jsonObject.Add(new JProperty(FACTORY, FACTORYNAME));
                jsonObject.Add(new JProperty(NAME, LOCATION_FACTORY));

                JObject updateProcessorJson = new JObject();
                updateProcessorJson.Add(new JProperty(FACTORY, UPDATEPROCESSOR_FACTORYNAME));
                updateProcessorJson.Add(new JProperty(NAME, UPDATE_PROCESSOR_LOCATION_FACTORY));

                // The add order sets the order of the entries in the output array.
                jsonArray.Add(updateProcessorJson);
                jsonArray.Add(jsonObject);
                jsonOutput = jsonArray.ToString();

            }
            catch (Exception exp)
            {
                // Only the inner exception's message text is carried into the new exception.
                throw new Exception("GetConfigProcessor:Unable to prepare jsonconfig." + Convert.ToString(exp.Message));
            }

            return jsonOutput;

        }
    }

    public class EDiscoveryDBAnalyticsSolrConfigProcessor : BaseEDiscoverySolrConfigProcessor
    {
        public const String UPDATEPROCESSOR_FACTORY = "com.pelvevel.app.update.DBAnalysisUtilFactory";
        public const String UPDATEPROCESSOR_FACTORYNAME = "AddDbSchemaDetails";

        /// <summary>
        /// Gives a one-entry array naming the DBAnalysisUtilFactory under the name
        /// "AddDbSchemaDetails".
        /// </summary>
        public override string GetConfigProcessor(bool enableProcessor)
        {
            string jsonOutput = null;
            try
            {
                JArray jsonArray = new JArray();
               
                JObject updateProcessorJson = new JObject();
                updateProcessorJson.Add(new JProperty(FACTORY, UPDATEPROCESSOR_FACTORY));
                updateProcessorJson.Add(new JProperty(NAME, UPDATEPROCESSOR_FACTORYNAME));

                jsonArray.Add(updateProcessorJson);
                jsonOutput = jsonArray.ToString();

            }
            catch (Exception exp)
            {
                throw new Exception("GetConfigProcessor:Unable to prepare jsonconfig." + Convert.ToString(exp.Message));
            }

            return jsonOutput;
        }
    }
}
