// Stand-in for the cloud API client's error: an HTTP status code with the answer's body.
using System;

namespace Noah.Cloud.App.ApiClient
{
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response)
            : base("HTTP " + statusCode + ": " + message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }
        public string Response { get; }

        internal static ApiException NotFound(string resource, object key)
            => Error(404, resource, key, "was not found");

        internal static ApiException Conflict(string resource, object key)
            => Error(409, resource, key, "already exists");

        internal static ApiException PreconditionFailed(string resource, object key)
            => Error(412, resource, key, "was changed by someone else (ETag mismatch)");

        private static ApiException Error(int status, string resource, object key, string what)
            => new ApiException(resource + " " + key + " " + what, status, "{\"type\":\"" + resource + "\",\"status\":" + status + ",\"detail\":\"" + resource + " " + key + " " + what + "\"}");
    }
}
