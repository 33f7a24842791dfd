/*
 * One policy type at value 0, which matches the default.
 */
namespace IdaMsg
{
    public enum IDAConfigurationPolicyType
    {
        ce_cint_policy_datadiscovery = 0
    }
}
