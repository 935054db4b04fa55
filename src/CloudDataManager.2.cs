namespace NoahDatabaseCoreCloud
{
    using System;

    public partial class CloudDataManager : IDisposable
    {
    }
}
