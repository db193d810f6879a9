/*
 * Registers a single JsonSerializerOptions with camelCase names and case-insensitive reading, so
 * every consumer shares the same rules. It returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace ObriRel.MongoliaFiscalService.Core
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddJsonOptions(this IServiceCollection services)
        {
            services.AddSingleton(new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            });

            return services;
        }
    }
}
