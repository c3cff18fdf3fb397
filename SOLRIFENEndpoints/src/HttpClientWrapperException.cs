using System;
using System.Net;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// A failed request, with the status code the service answered.
    /// </summary>
    public class HttpClientWrapperException : Exception
    {
        public HttpClientWrapperException(Exception inner, HttpStatusCode statusCode)
            : base(inner.Message, inner)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
