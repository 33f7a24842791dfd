/*
 * Maps command action names to handler objects and defines the validation each action gets.
 * ActionHandlerFactory builds a fixed table once, keyed by upper-cased action name, and returns
 * the shared BaseActionHandler for any other name. A single handler instance serves every request
 * for its action. Each handler reports whether validation is required and whether parameters are
 * mandatory, and its ValidateParameters fills a response whose invalidParams and error carry the
 * findings. SetConfigHandler checks that caching parameters fit the chosen mode and that the cache
 * directory is a drive-rooted folder path.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.commands
{
    public class ActionHandlerFactory
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards. Keys are upper-cased
        /// with the invariant culture so that lookups ignore case.
        /// </summary>
        private static Dictionary<string, ActionHandler> _handlers;
        private static BaseActionHandler _baseHandler;

        static ActionHandlerFactory()
        {
            _handlers = new Dictionary<string, ActionHandler>();
            _baseHandler = new BaseActionHandler();
            _handlers.Add(DM2CmdActions.Install_Updates.ToString().ToUpperInvariant(), new InstallUpdatesHandler());
            _handlers.Add(DM2CmdActions.Set_Configuration.ToString().ToUpperInvariant(), new SetConfigHandler());
            // These two actions keep the base behaviour, with validation off and a null
            // ValidateParameters result, except that parameters are mandatory.
            _handlers.Add(DM2CmdActions.Stop_CI_Service.ToString().ToUpperInvariant(), new ParametersMandatoryHandler());
            _handlers.Add(DM2CmdActions.Reset_Content_Indexing.ToString().ToUpperInvariant(), new ParametersMandatoryHandler());
        }

        /// <summary>
        /// The name is upper-cased the same way as the keys, so install_updates finds the install
        /// handler. Unknown names get the base handler, never null, while a null actionName throws.
        /// </summary>
        public static ActionHandler getActionHandler(string actionName)
        {
            if (_handlers.ContainsKey(actionName.ToUpperInvariant()))
                return _handlers[actionName.ToUpperInvariant()];
            else
                return _baseHandler;
        }
    }

    /// <summary>
    /// Each action's handler exposes two flags plus a validation method that reports problems
    /// through a DM2CmdValidateActionResp.
    /// </summary>
    public abstract class ActionHandler
    {
        public abstract bool validationRequired { get; }
        public abstract bool parametersMandatory { get;  }

        public abstract DM2CmdValidateActionResp ValidateParameters(List<DM2CmdParameter> paramValues, GetAdvanceSearchGroupDataResp actionDefn);
    }

    /// <summary>
    /// Default for actions with no table entry. Neither flag is set, and ValidateParameters returns
    /// null rather than an empty response, so callers must check the flag or handle null.
    /// </summary>
    public class BaseActionHandler : ActionHandler
    {
        public override bool validationRequired
        {
            get { return  false; }
        }

        public override bool parametersMandatory
        {
            get { return false; }
        }

        public override DM2CmdValidateActionResp ValidateParameters(List<DM2CmdParameter> paramValues, GetAdvanceSearchGroupDataResp actionDefn)
        {
            return null;
        }
    }

    /// <summary>
    /// Inherits the null-returning ValidateParameters and the false validationRequired; only the
    /// mandatory flag differs.
    /// </summary>
    public class ParametersMandatoryHandler : BaseActionHandler
    {
        public override bool parametersMandatory
        {
            get { return true; }
        }
    }

    public class SetConfigHandler : ActionHandler
    {
        /// <summary>
        /// Parameter names that CheckParamMisMatch treats as belonging to the online and offline
        /// caching modes. They are filled once by the static constructor and matched
        /// case-sensitively through List.Contains.
        /// </summary>
        private static List<string> _onlineParams;
        private static List<string> _offlineParams;

        public override bool parametersMandatory
        {
            get { return true; }
        }

        static SetConfigHandler()
        {
            _onlineParams = new List<string>();
            _offlineParams = new List<string>();

            _onlineParams.Add(DM2CmdActionParameters.updateInterval.ToString());
            _onlineParams.Add(DM2CmdActionParameters.maxConcurrentCrawlers.ToString());
            _onlineParams.Add(DM2CmdActionParameters.minMemoryUsage.ToString());

            _offlineParams.Add(DM2CmdActionParameters.maxCacheSize.ToString());
            _offlineParams.Add(DM2CmdActionParameters.minAvailMemory.ToString());
            _offlineParams.Add(DM2CmdActionParameters.ciLogLevel.ToString());
            _offlineParams.Add(DM2CmdActionParameters.cacheDir.ToString());
            _offlineParams.Add(DM2CmdActionParameters.cacheFiles.ToString());
            _offlineParams.Add(DM2CmdActionParameters.cacheMedia.ToString());
            _offlineParams.Add(DM2CmdActionParameters.minCacheStoreTime.ToString());
        }

        public override bool validationRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Adds one entry to response.invalidParams for every parameter whose name is in the list
        /// that does not fit the mode, and returns whether any were found. When offMode is true the
        /// online list is rejected, otherwise the offline list is. Names are compared
        /// case-sensitively here, unlike the lookups in ValidateParameters.
        /// </summary>
        private bool CheckParamMisMatch(Boolean offMode, List<DM2CmdParameter> paramValues, DM2CmdValidateActionResp response)
        {
            List<DM2CmdParameter> invalidParams;
            Boolean issueObserved = false;
            if(offMode)
            {
                invalidParams = paramValues.FindAll(delegate (DM2CmdParameter f) { return f.valueMap != null && _onlineParams.Contains(f.valueMap.name); });
                if(invalidParams.Count > 0)
                {
                    issueObserved = true;
                    foreach(DM2CmdParameter p  in invalidParams)
                    {
                        DM2CmdValidateActionParamError err = new DM2CmdValidateActionParamError()
                        {
                            parameter = p,
                            error  = new Error() { errorCode=(int)CommandErrorCodes.E_RS_INVALID_PARAM_OFFLINE_MODE, errLogMessage="Parameters are not valid for offline mode"}
                        };
                        response.invalidParams.Add(err);
                    }
                }
            }
            else
            {
                invalidParams = paramValues.FindAll(delegate (DM2CmdParameter f) { return f.valueMap != null && _offlineParams.Contains(f.valueMap.name); });
                if (invalidParams.Count > 0)
                {
                    issueObserved = true;
                    foreach (DM2CmdParameter p in invalidParams)
                    {
                        DM2CmdValidateActionParamError err = new DM2CmdValidateActionParamError()
                        {
                            parameter = p,
                            error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_PARAM_OFFLINE_MODE, errLogMessage = "Parameters are not valid for online mode" }
                        };
                        response.invalidParams.Add(err);
                    }
                }
            }
            
            return issueObserved;
        }

        /// <summary>
        /// Accepts only a path containing exactly one :\ sequence, at position 1, as in
        /// D:\cache\ci. The part after the drive letter is split on backslashes, and each segment
        /// is tested against the characters the platform forbids in file names. A path whose final
        /// segment has an extension, such as D:\cache\a.txt, is treated as a file and rejected.
        /// </summary>
        private bool CheckValidCacheDir(string cacheDir)
        {
            bool isValidDir = true;

            // index equals lastIndex only when the sequence appears once or not at all. The index
            // == 1 test then rules out the not-found case and any prefix before the drive letter,
            // so both a UNC path and D:\a:\b fail.
            int index = cacheDir.IndexOf(":\\");
            int lastIndex = cacheDir.LastIndexOf(":\\");
            if (index == lastIndex && index == 1)
            {
                // Substring(index + 1) keeps the leading backslash, so D:\cache becomes \cache and
                // splits into an empty segment and cache; the empty segment passes the character
                // test.
                cacheDir = cacheDir.Substring(index + 1);
                string[] parts = cacheDir.Split('\\');
                // The character class is built from the platform's invalid file-name characters,
                // escaped for the regex. Because that set includes path separators, it is applied
                // to each segment after splitting.
                System.Text.RegularExpressions.Regex containsABadCharacter = new System.Text.RegularExpressions.Regex("[" + System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");
                foreach (string part in parts)
                {
                    if (containsABadCharacter.IsMatch(part))
                    {
                        GlobalInitializer.getLogger().DebugLvl("CheckValidCacheDir", 1, "Path [{0}] contains invalid chars not allowed by windows", new object[] { cacheDir });
                        isValidDir = false;
                        break;
                    }
                }
                if (isValidDir)
                {
                    if (System.IO.Path.HasExtension(cacheDir))
                    {
                        GlobalInitializer.getLogger().DebugLvl("CheckValidCacheDir", 1, "Path [{0}] contains fileName ", new object[] { cacheDir });
                        isValidDir = false;
                    }
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("CheckValidCacheDir", 1, "Path [{0}] is not valid .. It is not in format \"<driveletter>:\\ \"" , new object[] { cacheDir });
                isValidDir = false;
            }            
            return isValidDir;
        }

      
        /// <summary>
        /// Runs two independent checks, each appending to response.invalidParams. If enableCaching
        /// is present, it must parse as a bool, and its value then decides which caching parameters
        /// are allowed. If cacheDir is present, it must pass CheckValidCacheDir. A request with
        /// neither parameter returns an empty, error-free response.
        /// </summary>
        public override DM2CmdValidateActionResp ValidateParameters(List<DM2CmdParameter> paramValues, GetAdvanceSearchGroupDataResp actionDefn)
        {
            DM2CmdValidateActionResp response = new DM2CmdValidateActionResp();
            response.invalidParams = new List<DM2CmdValidateActionParamError>();
            try
            {
                int i = paramValues.FindIndex(delegate (DM2CmdParameter f) { return f.valueMap != null && f.valueMap.name.Equals(DM2CmdActionParameters.enableCaching.ToString(), StringComparison.OrdinalIgnoreCase); });
                if (i != -1)
                {
                    string value = paramValues[i].valueMap.value;
                    bool cachingEnabled = false;
                    if (bool.TryParse(value, out cachingEnabled))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SetConfigHandler:ValidateParameters", 2, "EnableCaching is Set. Checking other parameters selected are valid for the mode");
                        // The parsed enableCaching value is passed as offMode, so when caching is
                        // true, the parameters on the online list are the ones rejected.
                        CheckParamMisMatch(cachingEnabled, paramValues, response);
                    }
                    else
                    {
                        DM2CmdValidateActionParamError err = new DM2CmdValidateActionParamError()
                        {
                            parameter = paramValues[i],
                            error = new Error() { errorCode=(int)CommandErrorCodes.E_RS_PARAM_INVALID, errLogMessage="EnableCaching value is not valid "  }
                        };
                        response.invalidParams.Add(err);
                    }
                }
                i = paramValues.FindIndex(delegate (DM2CmdParameter f) { return f.valueMap != null && f.valueMap.name.Equals(DM2CmdActionParameters.cacheDir.ToString(), StringComparison.OrdinalIgnoreCase); });
                if (i != -1)
                {
                    // A null cacheDir value throws inside CheckValidCacheDir and is reported
                    // through the catch as an invalid request, not as an invalid parameter.
                    string value = paramValues[i].valueMap.value;
                    if(!CheckValidCacheDir(value))
                    {
                        DM2CmdValidateActionParamError err = new DM2CmdValidateActionParamError()
                        {
                            parameter = paramValues[i],
                            error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_CACHEDIR, errLogMessage = "CacheDir is not in valid format " }
                        };
                        response.invalidParams.Add(err);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures outside the per-parameter checks become a request-level invalid-request
                // error. Entries already added to invalidParams are kept.
                GlobalInitializer.getLogger().logException("SetConfigHandler:ValidateParameters", e);
                response.error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_REQUEST, errLogMessage = e.Message };
            }
            return response;
        }
    }
}
