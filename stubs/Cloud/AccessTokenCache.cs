// Stand-in for the cloud API client's sign-in token refresh loop (no token service here).
namespace Noah.Cloud.App.ApiClient
{
    public static class AccessTokenCache
    {
        /// <summary>There is no token service to refresh from, so no loop is started.</summary>
        public static void StartThreadLoop() { }
    }
}
