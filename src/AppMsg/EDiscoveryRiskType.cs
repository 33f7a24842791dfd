namespace AppMsg
{
    public enum EDiscoveryRiskType
    {
    }
}
