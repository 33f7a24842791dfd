using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The results one engine answered, with the facets it computed over them.
    /// </summary>
    public class IRResultCollection
    {
        public ResponsePerEngine IndividualResponse;
        public IRResultTransform resultXformation;
    }
}
