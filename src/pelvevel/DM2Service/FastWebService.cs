/*
 * FastWebService holds no state and has only an empty parameterless constructor.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace pelvevel.DM2Service
{
    public class FastWebService
    {
        public FastWebService()
        {
        }
    }
}
