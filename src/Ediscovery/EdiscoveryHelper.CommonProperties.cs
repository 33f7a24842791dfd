/*
 * Builds the property list for a content-indexing data source by filtering and renaming the
 * incoming data source properties, then appending settings taken from a data governance plan and
 * from global parameters. GetCommonValidProperties makes one pass over datasource.properties. In
 * that pass it copies the names it recognises, gathers literal metadata into both a JSON object
 * and a name/value map, and records the plan id. It then fetches the plan through
 * OnGetPlanDetailEvent, which raises the GetPlanDetail event and returns the response left in the
 * event args. Filter values come from the plan's content-index policy first and fall back to
 * global parameters. GetLookUpParamsForLDAP builds a one-element JSON array that describes a
 * lookup keyed on a host name field.
 */
namespace com.pelvevel.biz.Ediscovery
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ApiMsg = global::ApiMsg;
    using DM2WebDB = global::DM2WebDB;
    using DM2ContentIndexingMsg;
    using IdaMsg = global::IdaMsg;
    using Newtonsoft.Json.Linq;
    using DM2WebLib;
    using DM2WebLib.Utils;
    using XmlManagedMsg;
    using Constants = global::Constants;

    public partial class EdiscoveryHelper : http.HttpBaseModule
    {
        /// <summary>
        /// Throws when no positive plan id was supplied or when the plan lookup returns null. Any
        /// other missing setting is either left out or given a default, so callers get a partial
        /// list rather than an error.
        /// </summary>
        public List<DM2ContentIndexingMsg.SEProperty> GetCommonValidProperties(int inventoryDatasourceId,
            DM2ContentIndexingMsg.SEDataSource datasource,
            int projectCloudId,
            bool isFileSystem,
            bool isEmailDataSource, bool isDbDataSource)
        {
            const string methodName = "EdiscoveryHelper:GetCommonValidProperties";
            var ediscoveryProperties = new List<DM2ContentIndexingMsg.SEProperty>();
            // jLiteralProperty and alwaysIncludedProperties record the literal metadata in two
            // forms, and only one of them is serialized at the end. The map also receives custom
            // properties and the data source name and type, which the JSON object never gets.
            var jLiteralProperty = new JObject();
            // isProtected and backedup keep their value of 0 unless the CI status and backed-up
            // status properties parse as integers. They are combined later into the single
            // protected flag.
            var isProtected = 0;
            var backedup = 0;
            // Becomes true only when the data source has at least one access node, and it is
            // passed on to GetfsIFindProperties.
            var isPushOnlyMetadataSet = false;
            var propertyList = datasource.properties;
            var alwaysIncludedProperties = new DM2ContentIndexingMsg.NameValueMaps()
            {
                nameValues = new List<DM2ContentIndexingMsg.NameValueMap>()
            };
            // Set when the caller supplies the incremental-scan property, which stops the default
            // "True" entry from being added near the end.
            var retainAllVersions = false;
            var dcPlanExists = false;
            var dcPlanId = 0;

            // Each property matches at most one branch, using culture-sensitive, case-sensitive
            // comparison, and unmatched names are dropped. A property with a null name throws when
            // it reaches the StartsWith check.
            foreach (var property in propertyList)
            {
                var additionalProperty = new DM2ContentIndexingMsg.NameValueMap();
                // Recognised pass-through names are copied into the result unchanged, keeping
                // whatever propertyNameSEA they already carry.
                if (string.Compare(property.propertyName, PROPERTY_INCLUDE_DIR_PATH) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_EXCLUDE_FILTERS) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_DO_INCREMENTALSCAN) == 0)
                {
                    retainAllVersions = true;
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_USER_NAME) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_PASSWORD) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_PUSH_ONLY_METADATA) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_RETAIN_ALL_VERSION) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_ENABLE_MONITORING) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_CLIENT_DISPLAY_NAME) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if (string.Compare(property.propertyName, PROPERTY_CA_CONFIG) == 0)
                {
                    ediscoveryProperties.Add(property);
                }
                else if(string.Compare(property.propertyName, FIELD_LDAP_CO) == 0)
                {
                    // The LDAP country keeps its own name in the map but is stored as
                    // "CountryName" in the JSON form.
                    additionalProperty.name = property.propertyName;
                    additionalProperty.value = property.propertyValue;
                    jLiteralProperty.Add(new JProperty("CountryName", property.propertyValue));
                    alwaysIncludedProperties.nameValues.Add(additionalProperty);
                }
                else if (string.Compare(property.propertyName, FIELD_LDAP_COUNTRY_CODE) == 0)
                {
                    // The country code is renamed to "CountryCode" in both literal forms.
                    additionalProperty.name = "CountryCode";
                    additionalProperty.value = property.propertyValue;
                    jLiteralProperty.Add(new JProperty("CountryCode", property.propertyValue));
                    alwaysIncludedProperties.nameValues.Add(additionalProperty);
                }
                else if (string.Compare(property.propertyName, FIELD_BACKEDUP_STATUS) == 0)
                {
                    // The map keeps the raw string while the JSON gets the parsed integer, so a
                    // value of "abc" appears as "abc" in the map and as "0" in the JSON.
                    additionalProperty.name = property.propertyName;
                    int.TryParse(property.propertyValue, out backedup);
                    additionalProperty.value = property.propertyValue;
                    jLiteralProperty.Add(new JProperty(FIELD_BACKEDUP_STATUS, backedup.ToString()));
                    alwaysIncludedProperties.nameValues.Add(additionalProperty);
                }
                else if (string.Compare(property.propertyName, FIELD_CI_STATUS) == 0)
                {
                    // CI status is ignored for email data sources, whose protected flag is forced
                    // to 1 further down.
                    if (!isEmailDataSource)
                    {
                        additionalProperty.name = property.propertyName;
                        int.TryParse(property.propertyValue, out isProtected);
                        additionalProperty.value = isProtected.ToString();
                        jLiteralProperty.Add(new JProperty(FIELD_CI_STATUS, isProtected.ToString()));
                        alwaysIncludedProperties.nameValues.Add(additionalProperty);
                    }
                }
                else if (string.Compare(property.propertyName, "dcplanid") == 0)
                {
                    // If "dcplanid" appears more than once, the last occurrence wins. Only
                    // positive integers are kept, so "-3" or "x" leaves 0, which later raises
                    // "Invalid plan Id".
                    dcPlanExists = true;
                    ediscoveryProperties.Add(property);
                    dcPlanId = int.TryParse(property.propertyValue, out int value) && value > 0 ? value : 0;
                }
                else if (string.Compare(property.propertyName, FIELD_DNS_HOSTNAME) == 0)
                {
                    // The DNS host name is forwarded under the fixed name "hostname".
                    ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
                    {
                        propertyName = "hostname",
                        propertyNameSEA = "hostname",
                        propertyValue = property.propertyValue
                    });
                }
                else if (string.Compare(property.propertyName, FIELD_LDAP_OS) == 0)
                {
                    // The LDAP operating system value is forwarded under the fixed name "ostype".
                    ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
                    {
                        propertyName = "ostype",
                        propertyNameSEA = "ostype",
                        propertyValue = property.propertyValue
                    });
                }
                else if (property.propertyName.StartsWith(PROPERTY_CUSTOM_PROPERTIES))
                {
                    // The custom-property prefix is stripped to give the field name. Entries whose
                    // name or value is blank after stripping are skipped.
                    var str = property.propertyName.Substring(PROPERTY_CUSTOM_PROPERTIES.Length);
                    if (!string.IsNullOrWhiteSpace(property.propertyValue) && !string.IsNullOrWhiteSpace(str))
                    {
                        // A name ending in "_SMV" is treated as multi-valued. For example, the
                        // prefix followed by "Dept_SMV" with value "a,,b" adds two entries, Dept=a
                        // and Dept=b, because empty pieces are removed.
                        if (str.EndsWith("_SMV"))
                        {
                            str = str.Remove(str.Length - "_SMV".Length);
                            // A name that was only "_SMV" becomes empty here and is skipped.
                            if (!string.IsNullOrWhiteSpace(str))
                            {
                                foreach (var val in property.propertyValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                {
                                    alwaysIncludedProperties.nameValues.Add(new DM2ContentIndexingMsg.NameValueMap()
                                    {
                                        name = str,
                                        value = val
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Without the suffix, the whole value, commas included, becomes a
                            // single entry.
                            alwaysIncludedProperties.nameValues.Add(new DM2ContentIndexingMsg.NameValueMap()
                            {
                                name = str,
                                value = property.propertyValue
                            });
                        }
                    }
                }
            }

            // Only the first access node's client id is forwarded. Any further nodes are ignored.
            if (datasource.accessNodes != null && datasource.accessNodes.Count > 0)
            {
                ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = PROPERTY_ACCES_NODE_CLIENT_ID,
                    propertyNameSEA = PROPERTY_ACCES_NODE_CLIENT_ID,
                    propertyValue = datasource.accessNodes[0].clientId.ToString()
                });
                isPushOnlyMetadataSet = true;
            }

            // This runs after the loop, so dcPlanId already holds the last valid "dcplanid" value,
            // or 0 if there was none.
            if (dcPlanId <= 0)
            {
                throw new Exception("Invalid plan Id");
            }

            var planInfo = OnGetPlanDetailEvent(dcPlanId);
            if (planInfo == null)
            {
                throw new Exception("No valid plan found");
            }

            // Push-only metadata is enabled only when the plan's policy is a data discovery policy
            // whose operation type is metadata. Any other policy, or a missing one, gives "False".
            var ciPolicy = planInfo?.ciPolicy?.detail?.ciPolicy;
            var isPushOnlyMetadataEnabled = ciPolicy != null && ciPolicy.ciPolicyType == IdaMsg.IDAConfigurationPolicyType.ce_cint_policy_datadiscovery
                && ciPolicy != null && ciPolicy.opType == IdaMsg.ContentIndexOpType.ce_ciop_metadata;

            var metaData = new DM2ContentIndexingMsg.SEProperty
            {
                propertyName = PROPERTY_PUSH_ONLY_METADATA,
                propertyValue = isPushOnlyMetadataEnabled.ToString()
            };


            // This is appended even when the input already held a push-only metadata property, so
            // the list can then contain two entries with this name.
            ediscoveryProperties.Add(metaData);

            var dbGlobalParam = new DM2WebDB.dmGlobalParam();

            // fileFilters is null when the plan has no policy or no filters, and each setting
            // below then falls back to a global parameter.
            var fileFilters = ciPolicy?.filters?.fileFilters;

            // include extension filter
            var fileExtFilters = fileFilters?.includeDocTypes;

            object filterConfig = null;

            // When the plan gives no included document types, the global include-filter parameter
            // is used. If that is also blank, no include-filter property is added and a level-2
            // message is logged.
            if (string.IsNullOrEmpty(fileExtFilters))
            {
                filterConfig = dbGlobalParam.GetGlobalParam(Constants.GDPR_INCLUDE_FILTERS);
                fileExtFilters = filterConfig != null && !string.IsNullOrWhiteSpace(filterConfig.ToString()) ? filterConfig.ToString() : string.Empty;
            }

            if (!string.IsNullOrEmpty(fileExtFilters))
            {
                var includeFilter = new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = PROPERTY_INCLUDE_FILTERS,
                    propertyNameSEA = PROPERTY_INCLUDE_FILTERS,
                    propertyValue = fileExtFilters
                };

                LogUtil.getLogger().DebugLvl(methodName, 10, "include filters [{0}]", fileExtFilters);
                ediscoveryProperties.Add(includeFilter);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 2, "No config found on extension filter");
            }

            // The plan's minimum size is in megabytes and is converted to bytes, so 5 becomes 5 ×
            // 1024 × 1024 = 5242880. When it is not set, -1 sends the code to the global
            // parameter, which is used as is, without any conversion.
            var globalMinDocSize = fileFilters != null && fileFilters.isminDocSizeSet ? fileFilters.minDocSize * 1024L * 1024L : -1L;
            if (globalMinDocSize < 0)
            {
                filterConfig = dbGlobalParam.GetGlobalParam(Constants.GDPR_MIN_DOC_SIZE);
                // A missing or unparsable global value gives 0, so the property is still added
                // with value "0". Only a negative global value reaches the "No config found"
                // branch.
                globalMinDocSize = filterConfig != null && !string.IsNullOrWhiteSpace(filterConfig.ToString())
                    && long.TryParse(filterConfig.ToString(), out long minDocSize) ? minDocSize : 0;
            }

            // min size filter
            if (globalMinDocSize >= 0)
            {
                var minsizeFilter = new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = PROPERTY_MIN_DOC_SIZE,
                    propertyNameSEA = PROPERTY_MIN_DOC_SIZE,
                    propertyValue = globalMinDocSize.ToString()
                };

                LogUtil.getLogger().DebugLvl(methodName, 10, "min doc size [{0}]", globalMinDocSize);
                ediscoveryProperties.Add(minsizeFilter);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 2, "No config found on min doc size");
            }

            // The maximum size follows the same rules: plan megabytes are converted to bytes, and
            // otherwise the raw global value is used, defaulting to 0.
            var globalMaxDocSize = fileFilters != null && fileFilters.ismaxDocSizeSet ? fileFilters.maxDocSize * 1024L * 1024L : -1L;
            if (globalMaxDocSize < 0)
            {
                filterConfig = dbGlobalParam.GetGlobalParam(Constants.GDPR_MAX_DOC_SIZE);
                globalMaxDocSize = filterConfig != null && !string.IsNullOrWhiteSpace(filterConfig.ToString())
                    && long.TryParse(filterConfig.ToString(), out long maxDocsize) ? maxDocsize : 0;
            }

            // max size filter
            if (globalMaxDocSize >= 0)
            {
                var maxsizeFilter = new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = PROPERTY_MAX_DOC_SIZE,
                    propertyNameSEA = PROPERTY_MAX_DOC_SIZE,
                    propertyValue = globalMaxDocSize.ToString()
                };

                LogUtil.getLogger().DebugLvl(methodName, 10, "max doc size [{0}]", globalMaxDocSize);
                ediscoveryProperties.Add(maxsizeFilter);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 2, "No config found on max doc size");
            }

            // exclude filter
            if (fileFilters != null && fileFilters.excludePaths?.Count > 0)
            {
                // Exclude paths are joined with commas, so ["C:\\a","D:\\b"] becomes
                // "C:\\a,D:\\b". The result is added alongside any exclude-filter property copied
                // from the input.
                var excludepaths = string.Join(",", fileFilters.excludePaths.ToArray());
                LogUtil.getLogger().DebugLvl(methodName, 10, "Exclude Paths: [" + excludepaths + "]");
                var excludePathsFilter = new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = PROPERTY_EXCLUDE_FILTERS,
                    propertyNameSEA = PROPERTY_EXCLUDE_FILTERS,
                    propertyValue = excludepaths
                };

                ediscoveryProperties.Add(excludePathsFilter);
            }

            // Email data sources always get 1. Otherwise a positive CI status wins, and if it is
            // not positive the backed-up status is used. For example, isProtected 0 with backedup
            // 2 gives 2, and isProtected 3 gives 3.
            var backedupStatus = isEmailDataSource ? 1 : isProtected > 0 ? isProtected : backedup;
            jLiteralProperty.Add(new JProperty(FIELD_IS_PROTECTED, backedupStatus.ToString()));
            LogUtil.getLogger().DebugLvl(methodName, 10, $"isProtected field is [{backedupStatus}]");
            alwaysIncludedProperties.nameValues.Add(new DM2ContentIndexingMsg.NameValueMap()
            {
                name = FIELD_IS_PROTECTED,
                value = backedupStatus.ToString()
            });

            // datasourceName and datasourceType are class-level values, not parameters of this
            // method. They are added only to the map form, and only when both are set.
            if (!string.IsNullOrEmpty(datasourceName) && datasourceType != DM2ContentIndexingMsg.SEDSType.ce_datasourcetype_unknown)
            {
                alwaysIncludedProperties.nameValues.Add(new DM2ContentIndexingMsg.NameValueMap()
                {
                    name = FIELD_DATA_SOURCE_NAME,
                    value = datasourceName
                });
                alwaysIncludedProperties.nameValues.Add(new DM2ContentIndexingMsg.NameValueMap()
                {
                    name = FIELD_DATA_SOURCE_TYPE,
                    value = datasourceType.ToString()
                });
            }

            // When FS iFind is enabled, the XML-encoded map is sent, including custom properties
            // and the data source name and type. Otherwise the JSON object is sent, which lacks
            // them.
            var literalMetadataProperty = dmConf.IsFSiFindEnabled() ? XMLEncoder.encode(alwaysIncludedProperties) : jLiteralProperty.ToString();

            var customLiteralProperty = new DM2ContentIndexingMsg.SEProperty
            {
                propertyName = PROPERTY_LITERALPROPERTY,
                propertyNameSEA = PROPERTY_LITERALPROPERTY,
                propertyValue = literalMetadataProperty
            };

            LogUtil.getLogger().DebugLvl(methodName, 10, "literalProperty field is [{0}]", literalMetadataProperty);

            ediscoveryProperties.Add(customLiteralProperty);

            var crawlType = DM2ContentIndexingMsg.DCubeCrawlType.Unknown;

            // ToDictionary throws if more than one non-empty "crawltype" property exists.
            // Enum.Parse throws when the value is neither a member name (matched case-sensitively)
            // nor a number.
            var propertyeWithValue = datasource.properties.Where(x => x.propertyName == "crawltype" && !string.IsNullOrEmpty(x.propertyValue))
                   .ToDictionary(t => t.propertyName, t => t.propertyValue);

            if (propertyeWithValue.ContainsKey("crawltype"))
            {
                propertyeWithValue.TryGetValue("crawltype", out string value);
                crawlType = (DM2ContentIndexingMsg.DCubeCrawlType)Enum.Parse(typeof(DM2ContentIndexingMsg.DCubeCrawlType), value);
            }

            // The lookup parameters are added only when GetLookUpParams returns non-blank text.
            var lookupStr = GetLookUpParams(inventoryDatasourceId, isFileSystem, crawlType);
            if (!string.IsNullOrWhiteSpace(lookupStr))
            {
                LogUtil.getLogger().DebugLvl(methodName, 10, "lookupparams field is [{0}]", lookupStr);
                var lookupParams = new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = PROPERTY_LOOK_UP_PARAMS,
                    propertyNameSEA = PROPERTY_LOOK_UP_PARAMS,
                    propertyValue = lookupStr
                };

                ediscoveryProperties.Add(lookupParams);
            }


            // Finds the first property named FIELD_CLIENT_ID. An unparsable value leaves
            // fsClientId at 0.
            var fsClientProperty = propertyList.Find(x => x.propertyName.CompareTo(FIELD_CLIENT_ID) == 0);

            var fsClientId = 0;
            if (fsClientProperty != null)
            {
                int.TryParse(fsClientProperty.propertyValue, out fsClientId);
                LogUtil.getLogger().DebugLvl(methodName, 4, "fsclientid [{0}] ", fsClientId);
            }

            if (isFileSystem)
            {
                // For file systems without an explicit client id, the client is resolved from the
                // DNS host name. The lookup type ORs the filesystem, Linux, Unix and Windows IDA
                // types into one mask.
                if (fsClientProperty == null)
                {
                    var propHostname = propertyList.Find(x => x.propertyName.CompareTo(FIELD_DNS_HOSTNAME) == 0);
                    if (propHostname != null && !string.IsNullOrEmpty(propHostname.propertyValue))
                    {
                        var lookupType = (int)(IdaMsg.IDAType.IDA_TYPE_FILESYSTEM |
                            IdaMsg.IDAType.IDA_TYPE_LINUX |
                            IdaMsg.IDAType.IDA_TYPE_UNIX |
                            IdaMsg.IDAType.IDA_TYPE_WINDOWS);

                        var clientId = new DM2WebDB.sea.dbEdiscovery().getClientIdFromHostName(propHostname.propertyValue, lookupType);
                        // Only a positive id is both added to the list and passed on. Otherwise
                        // fsClientId stays 0.
                        if (clientId > 0)
                        {
                            ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
                            {
                                propertyName = FIELD_CLIENT_ID,
                                propertyNameSEA = FIELD_CLIENT_ID,
                                propertyValue = clientId.ToString()
                            });

                            fsClientId = clientId;
                        }
                    }
                }

                LogUtil.getLogger().DebugLvl(methodName, 4, "fsclientid [{0}] ", fsClientId);
                // The extra file-system properties are appended only when the call returns a
                // non-empty list.
                var appendProperties = GetfsIFindProperties(projectCloudId, fsClientId, isPushOnlyMetadataSet);
                if (appendProperties != null && appendProperties.Count > 0)
                {
                    ediscoveryProperties.AddRange(appendProperties);
                }
            }

            // Every result carries the fixed appname GDPR.
            ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
            {
                propertyName = @"appname",
                propertyNameSEA = @"appname",
                propertyValue = GDPR
            });

            // candelete is always sent as "False", which is the text bool.ToString produces.
            ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
            {
                propertyName = @"candelete",
                propertyNameSEA = @"candelete",
                propertyValue = false.ToString()
            });

            // Incremental scan defaults to "True" unless the caller supplied its own value, which
            // was copied in the loop.
            if (!retainAllVersions)
            {
                ediscoveryProperties.Add(new DM2ContentIndexingMsg.SEProperty()
                {
                    propertyName = PROPERTY_DO_INCREMENTALSCAN,
                    propertyNameSEA = PROPERTY_DO_INCREMENTALSCAN,
                    propertyValue = true.ToString()
                });
            }
            if (!dcPlanExists)
            {
                throw new Exception("No Data Classification plan information provided");
            }

            return ediscoveryProperties;
        }

        /// <summary>
        /// Builds plan event args for the data governance class at the basic, detail and template
        /// property levels, then raises GetPlanDetail if it has any subscriber. A plan error is
        /// only logged, not thrown, and the caller treats a null PlanResponse as failure.
        /// </summary>
        private ApiMsg.PlanInfo OnGetPlanDetailEvent(int planId)
        {
            var planArgs = new PlanEventArgs(UserId, LocaleId, planId, ApiMsg.PlanClass.ce_planclass_data_governance,
                ApiMsg.PlanType.ce_plantype_unknown, 
                ApiMsg.PlanSubtype.ce_plansubtype_unknown,
                AppMsg.ListPropertyLevels.ce_proplvl_basic | AppMsg.ListPropertyLevels.ce_proplvl_detail 
                | AppMsg.ListPropertyLevels.ce_proplvl_template);

            GetPlanDetail?.Invoke(this, planArgs);
            if (planArgs.PlanError != null && planArgs.PlanError.errorCode != 0)
            {
                _logger.DebugLvl("EDiscoveryHelper:OnGetPlanDetailEvent", 1, "Unable to get plan details: error: " + planArgs.PlanError.errorMessage);
            }

            return planArgs.PlanResponse;
        }

        /// <summary>
        /// Returns a JSON array holding one lookup object, made of select fields (CI status, then
        /// backed-up status), a primary-key map from a host name field to FIELD_NET_HOSTNAME, an
        /// empty alias object, the DATASOURCE type, and the inventory id as a string. Any exception
        /// is logged and null is returned.
        /// </summary>
        private string GetLookUpParamsForLDAP(int inventoryDsID, bool isV2DataSource)
        {
            const string methodName = "EdiscoveryHelper:GetLookUpParamsForLDAP";
            string lookUpParam = null;
            try
            {
                var lookupParams = new JObject();
                var selectFields = new StringBuilder();
                selectFields.Append(FIELD_CI_STATUS);
                selectFields.Append(",");
                selectFields.Append(FIELD_BACKEDUP_STATUS);
                lookupParams.Add(new JProperty(SELECT_FIELDS, selectFields.ToString()));
                var primarykeyMap = new JObject();
                // V2 data sources key the primary-key map on FIELD_DNS_HOSTNAME_V2 instead of
                // FIELD_DNS_HOSTNAME.
                primarykeyMap.Add(new JProperty(isV2DataSource ? FIELD_DNS_HOSTNAME_V2 : FIELD_DNS_HOSTNAME, FIELD_NET_HOSTNAME));
                lookupParams.Add(new JProperty(PRIMARY_KEY_MAP, primarykeyMap));
                var alias = new JObject();
                lookupParams.Add(new JProperty(ALIAS, alias));
                lookupParams.Add(new JProperty(TYPE, DATASOURCE));
                lookupParams.Add(new JProperty(VALUE, inventoryDsID.ToString()));
                // JArray.ToString produces indented JSON text by default.
                lookUpParam = (new JArray { lookupParams }).ToString();
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(methodName, ex);
            }

            return lookUpParam;
        }
    }
}
