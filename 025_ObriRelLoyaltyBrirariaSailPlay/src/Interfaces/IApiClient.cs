/*
 * HTTP client contract with generic GET and POST calls that return typed responses, an optional
 * skipAuth flag, and a token fetch returning TokenResponse.
 */
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using System.Threading.Tasks;

namespace ObriRel.Loyalty.Briraria.SailPlay.Interfaces
{
    public interface IApiClient
    {
        Task<TResponse> GetAsync<TResponse>(string url, bool skipAuth = false);

        Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest data, bool skipAuth = false);

        Task<TokenResponse> GetTokenAsync();
    }
}
