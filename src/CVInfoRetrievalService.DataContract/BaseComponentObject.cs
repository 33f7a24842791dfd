/*
 * Names a configuration component and carries four maps of string-keyed object parameters, all
 * null on a new instance.
 */
using System.Collections.Generic;

namespace CVInfoRetrievalService.DataContract
{
    public class BaseComponentObject
    {
        public string name;
        /// <summary>
        /// This field is typed as IDictionary, unlike the three fields below it, so any dictionary
        /// implementation can be assigned to it.
        /// </summary>
        public IDictionary<string, object> additionalParams;
        public Dictionary<string, object> appendsParams;
        public Dictionary<string, object> defaultParams;
        public Dictionary<string, object> invariantsParams;
    }
}
