// Stand-in for the management server's workflow database layer (CvWorkflow.dbWorkflow): the XML namespace of workflow inputs (none: inputs are plain elements).
namespace CvWorkflow
{
    public class dbWorkflow
    {
        public const string Namespace = "";
    }
}
