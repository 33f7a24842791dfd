/*
 * Where a restore goes: in place, or a client and its paths.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class RestoreDestination
    {
        public bool inPlace;
        public CvEntitiesMsg.ClientEntity destClient;
        public List<string> destPath;
    }
}
