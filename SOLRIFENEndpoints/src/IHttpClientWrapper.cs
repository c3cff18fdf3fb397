/*
 * Contract for the HTTP helper, mixing blocking and task-based calls. Get, DeleteSync and
 * GetStream return directly, while Delete, PutAsync and PostAsync return tasks. The generic Get,
 * Delete and two-type PostAsync overloads return a typed object, and those result types must have
 * a parameterless constructor.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SOLRIFENEndpoints
{
    public interface IHttpClientWrapper
    {
        void AddHeader(string key, string value);

        HttpResponseMessage Get(string uri);

        Task<HttpResponseMessage> Delete(string uri);

        HttpResponseMessage DeleteSync(string uri);

        T Get<T>(string uri) where T : new();

        Task<T> Delete<T>(string uri) where T : new();

        Stream GetStream(string uri);

        Task<HttpResponseMessage> PutAsync(string uri, HttpContent content);

        Task<TResponse> PostAsync<TRequest, TResponse>(string uri, TRequest request) 
            where TRequest : class
            where TResponse : class, new();

        Task<HttpResponseMessage> PostAsync<TRequest>(string uri, TRequest request)
            where TRequest : class;
    }
}
