using System;
using NoahDatabaseCoreCloud;

namespace Example
{
    /// <summary>
    /// Connects to the cloud as the host does and prints what the start read.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (var manager = new CloudDataManager("https://localhost/api", "https://localhost/connect/token", "example-client", "example-secret", "noah.api noah.tools", Guid.NewGuid()))
            {
                var version = manager.CloudVersionInfo;
                Console.WriteLine($"Cloud version: {version.Major}.{version.Minor}.{version.Patch} ({version.EnvironmentName})");
                var blobs = manager.DatabaseBlobSizes;
                Console.WriteLine($"Blob limits: action data {blobs.MaxActionDataSize}, preview {blobs.MaxPreviewDataSize}, setup {blobs.MaxSetupDataSize}");
                Console.WriteLine($"Event subscription: {manager.EventSubscriptionGuid}");
            }
        }
    }
}
