/*
 * Describes asynchronous calls to named endpoints, either posting a typed request or fetching,
 * each returning a typed response.
 */
using System.Threading.Tasks;

namespace ObriRel.WebArrivals.Interfaces;

public interface IApiClient
{
    Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data);
    Task<TResponse> GetAsync<TResponse>(string endpoint);
}
