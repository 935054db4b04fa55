// Stand-in for the service library's response check: a non-success answer becomes the API exception.
using Noah.Cloud.App.ApiClient;

namespace Noah.Service
{
    public static class EmptyApiResultChecker
    {
        public static void Check(ApiResponse result)
        {
            if (result == null)
                throw new ApiException("No response", 500, null);
            if (!result.IsSuccess)
                throw new ApiException(result.HttpStatusCode.ToString(), (int)result.HttpStatusCode, result.Body);
        }
    }
}
