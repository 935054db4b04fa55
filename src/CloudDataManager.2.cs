namespace NoahDatabaseCoreCloud
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using AutoMapper;
    using log4net;
    using Noah.Cloud.App.Public.Model;
    using Noah.Cloud.App.Tools.Public.Model;
    using Noah.Cloud.Common.Public.Model;
    using NoahDatabaseCoreCloud.Helpers.Caches;
    using NoahDatabaseCoreCloud.Model.Mapper;
    using NoahSystemCS_SharedLib.DatabaseSharedClasses;
    using NoahWebIntegration;

    public partial class CloudDataManager : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CloudDataManager));

        /// <summary>
        /// The data manager created last; set by the constructor, cleared by Dispose.
        /// </summary>
        public static CloudDataManager Current { get; private set; }

        /// <summary>
        /// The name of the audiogram file format, set by the static constructor.
        /// </summary>
        internal static string AudFileFmtName { get; private set; }

        internal ApiClientWrapper ApiClient { get; private set; }
        internal CacheManager TransportCache { get; private set; }
        internal IMapper Mapper { get; private set; }
        public CloudVersionInfo CloudVersionInfo { get; private set; }
        public DatabaseBlobs DatabaseBlobSizes { get; private set; }

        /// <summary>
        /// The event subscription of this machine, kept current at start.
        /// </summary>
        public Guid EventSubscriptionGuid { get; private set; }

        /// <summary>
        /// Connects to the cloud with the given connection settings: builds the API client
        /// wrapper, the caches and the mapper, reads the cloud version and blob limits and keeps
        /// the event subscription of this machine current.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CloudDataManager(string baseUrl, string tokenEndpointUrl, string clientId, string clientSecret, string extraClientScopes, Guid tenantId)
        {
            ApiClient = new ApiClientWrapper(baseUrl, true, tokenEndpointUrl, clientId, clientSecret, extraClientScopes, tenantId);
            TransportCache = new CacheManager();
            Mapper = new MapperConfiguration(cfg => cfg.AddProfile<CloudMapperProfile>()).CreateMapper();
            Current = this;

            Task.Run(async () =>
            {
                CloudVersionInfo = Mapper.Map<CloudVersionInfo>(await ApiClient.GetCloudVersionInfoAsync());
                DatabaseBlobSizes = Mapper.Map<DatabaseBlobs>(await ApiClient.NoahBlobSizeLimitsGetAsync());

                var callbackUrl = $"{(LocalWebApplication.IsHttps ? "https" : "http")}://localhost:{LocalWebApplication.Port}/api/eventreceiver";
                var subscription = (await ApiClient.EventSubscriptionsGetPagedAsync(0, int.MaxValue)).Data
                    .FirstOrDefault(s => s.CallbackUrl == callbackUrl);
                EventSubscriptionGuid = subscription != null
                    ? await EnsureSubscribedAllEventTypesAsync(subscription)
                    : await CreateNewEventSubscriptionAsync();
            }).GetAwaiter().GetResult();
        }

        #region Logging
        internal static void LogError(string message)
        {
            log.Error(message);
        }

        internal static void LogError(Exception ex)
        {
            log.Error($"{ex.GetType()}, {ex.GetCombinedMessages()}", ex);
        }

        internal static void LogMessage(string message)
        {
            log.Info(message);
        }
        #endregion

        internal static DateTime GetServerTime()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Runs the online action; when it fails or does not end within the given seconds, this
        /// is logged and the offline action runs instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task LogOffUntilOnlineAsync(string operation, int seconds, Func<Task> online, System.Action offline)
        {
            try
            {
                var call = online();
                if (await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(seconds))) != call)
                    throw new TimeoutException($"{operation} did not end within {seconds} s.");
                await call;
            }
            catch (Exception ex)
            {
                LogError($"{operation} failed, working offline: {ex.GetCombinedMessages()}");
                offline();
            }
        }

        #region Noah4 lookups
        internal async Task<Patient> GetPatientNoah4Async(Guid patientGuid)
        {
            return (await ApiClient.PatientsGetByIdAsync(patientGuid, null)).Item2;
        }

        internal async Task<PatientGroup> GetPatientGroupNoah4Async(Guid patientGroupGuid)
        {
            return (await ApiClient.PatientGroupsGetPagedAsync(0, int.MaxValue)).Data
                .SingleOrDefault(g => g.Guid.Guid == patientGroupGuid);
        }

        internal async Task<CompleteUserAccount> GetUserNoah4Async(Guid userGuid)
        {
            return await UsersCache.GetSrcUserByGuidAsync(userGuid, Mapper, ApiClient);
        }
        #endregion
    }
}
