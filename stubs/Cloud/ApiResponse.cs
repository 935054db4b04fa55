// Stand-in for the cloud API client's answer types: the response with its status and headers, and the HttpResult of the plain calls.
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Noah.Cloud.App.ApiClient
{
    public class ApiResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;
        public HttpResponseHeaders HttpResponseHeaders { get; } = new HttpResponseMessage().Headers;
        internal string Body { get; set; }

        internal bool IsSuccess => (int)HttpStatusCode >= 200 && (int)HttpStatusCode <= 299;
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T Payload { get; set; }
    }

    public class HttpResult<T>
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ETag { get; set; }
        public T Result { get; set; }
    }
}
