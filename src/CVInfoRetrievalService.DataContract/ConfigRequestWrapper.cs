/*
 * Batches component requests and property requests in two separate lists.
 */
using System.Collections.Generic;

namespace CVInfoRetrievalService.DataContract
{
    public class ConfigRequestWrapper
    {
        public List<ComponentRequestWrapper> componentRequest;
        public List<PropertyRequestWrapper> propertiesRequest;
    }
}
