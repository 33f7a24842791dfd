/// <summary>
/// Pairs a display name with an internal bucket name and a flag marking whether the bucket is
/// applied. All three stay writable after construction.
/// </summary>
public class Bucket
{
    private string bucketDisplayName;
    private string bucketName;
    private bool isAppliedBucket;

    /// <summary>
    /// The two-argument form leaves IsAppliedBucket at false, the bool default.
    /// </summary>
    public Bucket(string _bucketDisplayName, string _bucketName)
    {
        bucketDisplayName = _bucketDisplayName;
        bucketName = _bucketName;
    }

    public Bucket(string _bucketDisplayName, string _bucketName, bool _isAppliedBucket)
    {
        bucketDisplayName = _bucketDisplayName;
        bucketName = _bucketName;
        isAppliedBucket = _isAppliedBucket;
    }

    public string DisplayName
    {
        get
        {
            return bucketDisplayName;
        }
        set
        {
            bucketDisplayName = value;
        }
    }

    public string BucketName
    {
        get
        {
            return bucketName;
        }
        set
        {
            bucketName = value;
        }
    }

    public bool IsAppliedBucket
    {
        get
        {
            return isAppliedBucket;
        }
        set
        {
            isAppliedBucket = value;
        }
    }
}
