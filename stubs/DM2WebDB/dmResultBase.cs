// Stand-in for the management server's result node object.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmResultBase
    {
        // Child nodes by the full name of their type.
        protected readonly Dictionary<string, dmResultBase> nodes = new Dictionary<string, dmResultBase>();

        /// <summary>The child node of the type named, or null when the node has none.</summary>
        public dmResultBase GetNode(string typeName)
        {
            dmResultBase node;
            return nodes.TryGetValue(typeName, out node) ? node : null;
        }
    }
}
