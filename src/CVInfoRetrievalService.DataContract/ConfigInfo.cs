/*
 * Groups a configuration's components into six maps, one per section, each keyed by string to a
 * BaseComponentObject. All six are null on a new instance.
 */
using System.Collections.Generic;

namespace CVInfoRetrievalService.DataContract
{
    public class ConfigInfo
    {
        public Dictionary<string, BaseComponentObject> initParams;
        public Dictionary<string, BaseComponentObject> queryParser;
        public Dictionary<string, BaseComponentObject> requestHandlers;
        public Dictionary<string, BaseComponentObject> searchComponents;
        public Dictionary<string, BaseComponentObject> transformer;
        public Dictionary<string, BaseComponentObject> updateProcessor;
    }
}
