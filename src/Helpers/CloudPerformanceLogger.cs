/*
 * Sets up a log4net logger once, in the static constructor, on the first use of the class. It
 * looks for a config file first under the common application data folder, then next to the
 * assembly. Only when one of them exists does it configure log4net from that file and write a
 * startup line. Log is assigned whether or not a file was found.
 */
using log4net;
using log4net.Config;
using NoahDataObjects;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    static class CloudPerformanceLogger
    {
        /// <summary>
        /// Set only by the static constructor, and only when a config file was found.
        /// </summary>
        static bool enabled = false;

        public static ILog Log;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CloudPerformanceLogger()
        {
            string configPath = Assembly.GetExecutingAssembly().Location + "UNREADABLE_CONFIG_SUFFIX";
            FileInfo configFile = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("UNREADABLE_CONFIG_PATH_FORMAT", Path.DirectorySeparatorChar, Path.GetFileName(configPath))));
            // The common application data file takes precedence, and the path built from the
            // assembly location is tried only when that file is absent.
            if (!configFile.Exists)
            {
                configFile = new FileInfo(configPath);
            }
            if (configFile.Exists)
            {
                // ConfigureAndWatch also re-reads the file whenever it changes.
                XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(), configFile);
                enabled = true;
            }
            Log = LogManager.GetLogger("UNREADABLE_LOGGER_NAME");
            if (enabled)
            {
                Log.InfoFormat("UNREADABLE_STARTUP_MESSAGE");
            }
        }

        public static bool Enabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }
    }
}
