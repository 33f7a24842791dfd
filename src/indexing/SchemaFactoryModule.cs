/*
 * Turns schema and configuration edit requests for a collection into the JSON commands the index
 * server's schema and config endpoints take, and posts them to the URL found under SolrUrl in the
 * additional info. SchemaEdit and ConfigEdit collect commands into a JArray in request order,
 * small helpers build each command's name and body, and Post flattens the array into one JSON body
 * and reports the HTTP outcome as a SchemaError. The module keeps no state between calls, so one
 * shared instance serves every caller.
 */
using System.Collections.Generic;
using System.Net;
using CVInfoRetrievalService.DataContract;
using DM2WebLib;
using DM2WebLib.Utils;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.util;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.indexing
{
    /// <summary>
    /// Edits the schema and the configuration of a collection through the index server's schema
    /// and config APIs; the context names the collection's URL ("SolrUrl").
    /// </summary>
    public class SchemaFactoryModule : ISchemaModule
    {
        private const string SOLR_URL = "SolrUrl";
        private static readonly SchemaFactoryModule instance = new SchemaFactoryModule();

        public static ISchemaModule GetInstance()
        {
            return instance;
        }

        public SchemaError SchemaEdit(SchemaRequest schRequest, JObject addtionalInfo)
        {
            JArray commands = new JArray();
            // Field commands come first, then dynamic fields, then copy fields; Post keeps this
            // order in the body.
            AddFieldCommands(commands, schRequest.fieldObjects, "field");
            AddFieldCommands(commands, schRequest.dynamicFieldObjects, "dynamic-field");
            // A null copy field list adds nothing; each destination to add or remove gives its own
            // command, e.g. dests [a, b] give two add-copy-field commands.
            foreach (CopyFieldObject copyField in schRequest.copyFieldObjects ?? new List<CopyFieldObject>())
            {
                copyField.addDestFieldNames?.ForEach(dest => commands.Add(Command("add-copy-field", new JObject { ["source"] = copyField.fieldName, ["dest"] = dest })));
                copyField.removeDestFieldNames?.ForEach(dest => commands.Add(Command("delete-copy-field", new JObject { ["source"] = copyField.fieldName, ["dest"] = dest })));
            }
            return Post(HttpUtil.CombineUrl((string)addtionalInfo[SOLR_URL], "schema"), commands, "SchemaFactoryModule:SchemaEdit");
        }

        public SchemaError ConfigEdit(ConfigRequestWrapper configRequest, JObject addtionalInfo)
        {
            JArray commands = new JArray();
            foreach (ComponentRequestWrapper component in configRequest.componentRequest ?? new List<ComponentRequestWrapper>())
            {
                // The name joins operation and component, e.g. ADD of ConfigComponentSearch gives
                // add-searchcomponent.
                string command = OperationName(component.operationType) + "-" + ComponentName(component.configComponent);
                // A delete sends only the component's name; other operations send the whole
                // component as JSON.
                commands.Add(component.operationType == ApiOperationType.DELETE ?
                    Command(command, component.componentInfo.name) : Command(command, IndexingUtil.BaseComponentObjToJsonObj(component.componentInfo)));
            }
            foreach (PropertyRequestWrapper property in configRequest.propertiesRequest ?? new List<PropertyRequestWrapper>())
            {
                // Deleting a user property gives unset-user-property with its name as body; a
                // plain property set gives set-property.
                string command = (property.operationType == ApiOperationType.DELETE ? "unset-" : "set-") +
                    (property.configPropertyType == ConfigPropertyType.USER_PROPERTY ? "user-property" : "property");
                commands.Add(property.operationType == ApiOperationType.DELETE ?
                    Command(command, property.componentInfo.name) : Command(command, new JObject { [property.componentInfo.name] = property.componentInfo.value }));
            }
            return Post(HttpUtil.CombineUrl((string)addtionalInfo[SOLR_URL], "config"), commands, "SchemaFactoryModule:ConfigEdit");
        }

        private static void AddFieldCommands(JArray commands, List<FieldObject> fields, string kind)
        {
            // A null field list adds nothing, and an operation other than ADD, UPDATE or DELETE
            // adds no command.
            foreach (FieldObject field in fields ?? new List<FieldObject>())
            {
                switch (field.operation)
                {
                    case FieldOperationType.ADD:
                        commands.Add(Command("add-" + kind, FieldDefinition(field)));
                        break;
                    case FieldOperationType.UPDATE:
                        // UPDATE is sent as replace with the full definition rebuilt from the
                        // field.
                        commands.Add(Command("replace-" + kind, FieldDefinition(field)));
                        break;
                    case FieldOperationType.DELETE:
                        commands.Add(Command("delete-" + kind, new JObject { ["name"] = field.fieldName }));
                        break;
                }
            }
        }

        private static JObject FieldDefinition(FieldObject field)
        {
            // Features map onto attributes, e.g. Searchable plus Sorting gives indexed and
            // docValues true, stored false.
            JObject definition = new JObject
            {
                ["name"] = field.fieldName,
                ["type"] = FieldTypeName(field.datatype),
                ["indexed"] = field.features.HasFlag(FeatureList.Searchable),
                ["stored"] = field.features.HasFlag(FeatureList.ShowInResults),
                ["docValues"] = field.features.HasFlag(FeatureList.FacetOrExport) || field.features.HasFlag(FeatureList.Sorting),
                ["multiValued"] = field.features.HasFlag(FeatureList.MultiValued),
                ["required"] = field.features.HasFlag(FeatureList.Required)
            };
            // A default is written only when given; otherwise the key is left out.
            if (field.defaultValue != null)
            {
                definition["default"] = field.defaultValue;
            }
            return definition;
        }

        // The index server's type of each schema data type (SchemaConfigHandler maps them back).
        private static string FieldTypeName(string datatype)
        {
            // Unlisted type names pass through unchanged, e.g. plong stays plong.
            switch (datatype)
            {
                case "UtcDate": return "utcdatetime";
                case "Long": return "plong";
                case "Int": return "pint";
                case "Double": return "pdouble";
                case "Float": return "pfloat";
                case "LowerCaseString": return "lowercase";
                case "LongString": return "text_general_rev";
                case "Boolean": return "boolean";
                case "Location": return "location";
                case "Binary": return "binary";
                case "String": return "string";
                default: return datatype;
            }
        }

        private static string OperationName(ApiOperationType operation)
        {
            // Any operation other than DELETE or ADD is named update.
            return operation == ApiOperationType.DELETE ? "delete" : (operation == ApiOperationType.ADD ? "add" : "update");
        }

        private static string ComponentName(ConfigComponentName component)
        {
            switch (component)
            {
                case ConfigComponentName.ConfigComponentHandler: return "requesthandler";
                case ConfigComponentName.ConfigComponentSearch: return "searchcomponent";
                case ConfigComponentName.ConfigComponentUpdate: return "updateprocessor";
                // Other components use their name without underscores in lower case, e.g. A_B
                // becomes ab.
                default: return component.ToString().Replace("_", string.Empty).ToLowerInvariant();
            }
        }

        private static JObject Command(string name, JToken body)
        {
            // Each command is a one-property object keyed by the command name.
            return new JObject { [name] = body };
        }

        /// <summary>
        /// Sends the commands one after the other in one body, as the APIs take them; an empty list
        /// sends nothing.
        /// </summary>
        private static SchemaError Post(string url, JArray commands, string function)
        {
            // Starts as OK with an empty error, which is also what an empty command list returns.
            SchemaError result = new SchemaError { httpErrorCode = HttpStatusCode.OK, error = new ErrorInfo() };
            if (commands.Count == 0)
            {
                return result;
            }
            // Writing name and body pairs keeps repeated keys, e.g. two add-field commands both
            // appear in one body, which a single JObject could not hold.
            List<string> parts = new List<string>();
            foreach (JObject command in commands)
            {
                foreach (JProperty property in command.Properties())
                {
                    parts.Add(new JProperty(property.Name, property.Value).ToString());
                }
            }
            HttpUtil.HttpResp resp = HttpUtil.HttpPostString(new HttpUtil.HttpReq
            {
                inputUrl = url,
                contentType = "application/json",
                bodyData = "{" + string.Join(",", parts) + "}",
                logReq = true,
                logResp = true
            });
            // The HTTP status is copied even on failure, so callers can read it.
            result.httpErrorCode = resp.statusCode;
            // Any status but 200 fails: the reply text, else the exception text, is logged and
            // stored under error code 12605.
            if (resp.statusCode != HttpStatusCode.OK)
            {
                LogUtil.getLogger().DebugLvl(function, 1, "Edit of [{0}] failed: {1} {2}", url, resp.statusCode, resp.responseString ?? resp.exceptionStr);
                result.error = IndexingUtil.GetErrorObj(function, 12605, resp.responseString ?? resp.exceptionStr);
            }
            return result;
        }
    }
}
