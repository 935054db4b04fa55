using System;
using NoahDatabaseCoreCloud;
using Xunit;

// The stand-in cloud and CloudDataManager.Current live once per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoahDatabaseCoreCloud.Tests
{
    internal static class TestCloud
    {
        /// <summary>Creates the data manager as the example does.</summary>
        internal static CloudDataManager NewManager()
        {
            return new CloudDataManager("https://localhost/api", "https://localhost/connect/token", "test-client", "test-secret", "noah.api noah.tools", Guid.NewGuid());
        }
    }
}
