namespace com.pelvevel.biz.search
{
    public enum roleType
    {
        // The review set's analytics role (CloudUtils.CreateLegacyCloudV2: role 8 is the review set's).
        ROLE_ANALYTICS = 8
    }
}
