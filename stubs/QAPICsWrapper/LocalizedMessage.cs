// Stand-in for the QSDK API's localized error messages (QAPICsWrapper.LocalizedMessage): the catalogue is not here, so a message is its id and arguments, as EvEventManaged writes it.
using System.Collections.Generic;

namespace QAPICsWrapper
{
    public class LocalizedMessage
    {
        public string getLocalizedMessage(int messageId, List<string> paramsInOrder)
        {
            CVManaged.EvEventManaged catalogue = new CVManaged.EvEventManaged();
            foreach (string param in paramsInOrder ?? new List<string>())
                catalogue.push(param);
            string message;
            catalogue.evPrintf((uint)messageId, out message, int.MaxValue, 0);
            return message;
        }
    }
}
