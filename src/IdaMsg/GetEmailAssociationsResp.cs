/*
 * Response listing email policy associations; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace IdaMsg
{
    public class GetEmailAssociationsResp
    {
        public List<EmailPolicyAssociation> associations;
    }
}
