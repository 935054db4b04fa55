namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Names of the settings that give cache lifetimes in seconds.
    /// </summary>
    internal static class CacheTimeouts
    {
        internal const string EVENT_ORIGINS_KEY = "EventOriginsCacheSeconds";
    }
}
