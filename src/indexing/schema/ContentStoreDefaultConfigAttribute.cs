/*
 * Supplies a configuration type that relies entirely on the base class's handlers, properties and
 * default-search-field update, with empty post and property hooks. It also offers static builders
 * for three response transformers that other code can queue as TRANSFORMER components; none are
 * queued here.
 */
using System.Collections.Generic;
using CVInfoRetrievalService.DataContract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Default config that adds no post or property configuration of its own.
    /// </summary>
    public class ContentStoreDefaultConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreDefaultConfigAttribute";

        public ContentStoreDefaultConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig) { }

        /// <summary>
        /// Reports this type's name from TYPE_NAME, so renaming that constant changes the reported
        /// name.
        /// </summary>
        protected override string GetTypeName()
        {
            return ContentStoreDefaultConfigAttribute.TYPE_NAME;
        }

        /// <summary>
        /// Left empty, so PostSchemaConfigChange returns only the four base handler requests.
        /// </summary>
        protected override void PopulatePostConfig()
        {
        }

        /// <summary>
        /// Left empty, so only the three base properties are sent.
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
        }

        #region Transformer Names

        public struct TransformerNames
        {
            public const string CONCAT = "concat";
            public const string COMPRESS = "compress";
            public const string FORMATDT = "formatdt";
        }
        #endregion

        #region Transformers
        /// <summary>
        /// Each builder returns a new object holding only a name and a class, so
        /// GetComponentRequestObject chooses ADD or UPDATE from the name alone.
        /// </summary>
        public class Transformer
        {
            public static BaseComponentObject GetConcatTransformer()
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = ContentStoreDefaultConfigAttribute.TransformerNames.CONCAT,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(baseComponentObject.additionalParams, "class", "com.pelvevel.solr.response.transform.CvConcatTransfomerFactory");
                return baseComponentObject;
            }
            public static BaseComponentObject GetCompressTransformer()
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = ContentStoreDefaultConfigAttribute.TransformerNames.COMPRESS,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(baseComponentObject.additionalParams, "class", "com.pelvevel.solr.response.transform.CvCompressFieldTransformerFactory");
                return baseComponentObject;
            }
            public static BaseComponentObject GetDateTimeTransformer()
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = ContentStoreDefaultConfigAttribute.TransformerNames.FORMATDT,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(baseComponentObject.additionalParams, "class", "com.pelvevel.solr.response.transform.CvDateTimeFormatterFactory");
                return baseComponentObject;
            }
        }

        #endregion
    }
}
