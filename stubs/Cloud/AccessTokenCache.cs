// Stand-in for the cloud API client's sign-in token refresh loop (no token service here).
using System.Threading;

namespace Noah.Cloud.App.ApiClient
{
    public static class AccessTokenCache
    {
        private static int started;

        public static void StartThreadLoop() => Interlocked.Exchange(ref started, 1);
    }
}
