// Stand-in for the host's server libraries: local cache access, authentication scheme, settings and data type records.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NoahServerLib
{
    public static class LocalCacheAccess
    {
        public static bool AuthenticationReleased { get; set; }
        public static Dictionary<string, int> GlobalClientSettings { get; } = new Dictionary<string, int>();

        public static Task ReleaseAuthenticationAsync()
        {
            AuthenticationReleased = true;
            return Task.CompletedTask;
        }

        public static void GlobalClientsettingsSet(int value, string key)
        {
            lock (GlobalClientSettings) GlobalClientSettings[key] = value;
        }

        public static void RemoveAllAppSettingsFromDatabaseCache(string key)
        {
            lock (GlobalClientSettings) GlobalClientSettings.Remove(key);
        }
    }

    public static class RankedAuthentication
    {
        public static string Scheme { get; set; } = "RankedAuthentication";
    }

    public class Augenblick
    {
        public const string augenblick = nameof(augenblick);
    }
}

namespace NoahGlobalObjects
{
    public class Settings
    {
        public static Settings Current { get; } = new Settings();
        public bool IsCloudAccount { get; set; } = true;
    }
}

namespace NoahServerLib881
{
    public class CDataType
    {
        public short Code { get; set; }
        public string Name { get; set; }
        public short DataFmtStd { get; set; }
        public bool IsXml { get; set; }
    }
}
