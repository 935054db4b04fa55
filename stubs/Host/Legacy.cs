// Stand-in for the host's legacy helper libraries: action file names, validation settings, notifications and log extensions.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using log4net;

namespace NoahCommonCS
{
    public static class NoahCommon
    {
        public static string GetActionFileName(int id)
        {
            return Path.Combine(ConfigurationManager.AppSettings["ActionFileFolder"] ?? string.Empty, id + ".dat");
        }
    }
}

namespace PRIVEVEX.Noah.CommonUtil
{
    public static class NoahSettings
    {
        public static List<int> GetLegacyValidationUncheckedDT()
        {
            return (ConfigurationManager.AppSettings["LegacyValidationUncheckedDataTypes"] ?? string.Empty)
                .Split(',')
                .Select(s => int.TryParse(s.Trim(), out var code) ? (int?)code : null)
                .Where(c => c.HasValue)
                .Select(c => c.Value)
                .ToList();
        }
    }
}

namespace PRIVEVEX.Noah.NoahDataInterfaces
{
    public class DatabaseNotification
    {
        public string EventType { get; set; }
        public int PatientID { get; set; }
        public string Data { get; set; }
    }
}

namespace Noah.Cloud.Common.Public.Extensions
{
    public static class LogExtensions
    {
        public static void DebugFormatted(this ILog log, string message)
        {
            log.Debug(message);
        }
    }
}

namespace PRIVEVEX.Noah.Cloud.Common.Public.Model
{
    internal static class PrivevexModelNamespace { }
}

namespace Noah.Core
{
    internal static class CoreNamespace { }
}

namespace NoahErrorDef
{
    internal static class ErrorDefNamespace { }
}

namespace Noah.Cloud.Common.Public.PerformanceChecker
{
    internal static class PerformanceCheckerNamespace { }
}
