/*
 * Carries the two key strings from a review set's redaction field: entityKeys are resolved into
 * entity values by ObtainSensitiveEntities, and customKeys are appended as given after those
 * values.
 */
using DM2ContentIndexingDataContract;
using com.pelvevel.biz.helper.xml;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using com.pelvevel.biz.com.pelvevel.biz.export.format.edrm11;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using AppMsg;
using com.pelvevel.biz.search;
using System.IO.Compression;
using SevenZip;

namespace com.pelvevel.biz.Ediscovery
{
    public class RedactProp
    {
        public RedactProp(string entityKeys, string customKeys)
        {
            this.entityKeys = entityKeys;
            this.customKeys = customKeys;
        }
        public string entityKeys{ get; set; }
        public string customKeys { get; set; }
    }
}
