/*
 * Links a subclient entity with one user mailbox's details.
 */
namespace IdaMsg
{
    public class EmailPolicyAssociation
    {
        public CvEntitiesMsg.SubClientEntity subclientEntity;
        public UserMailBoxInfo userMailBoxInfo;
    }
}
