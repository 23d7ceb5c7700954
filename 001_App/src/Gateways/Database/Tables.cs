namespace App.Gateways.Database
{
    /// <summary>
    /// Table names of the cache schema that DatabaseDeployer creates.
    /// </summary>
    public static class Tables
    {
        public const string TourCacheLink = "TourCacheLink";
        public const string CacheRecord = "CacheRecord";
    }

    /// <summary>
    /// Column names of the cache schema, by table.
    /// </summary>
    public static class Columns
    {
        public static class TourCacheLink
        {
            public const string Tour = "TourId";
            public const string CacheRecord = "CacheRecordId";
        }

        public static class CacheRecord
        {
            public const string Id = "Id";
        }
    }
}
