/*
 * Registers one shared JsonSerializerOptions instance that writes and reads property names in
 * camelCase, for any service that asks for these options.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace ObriRel.WebArrivals.Core;

public static class ServiceCollectionExtensions
{
    public static void AddJsonOptions(this IServiceCollection services)
    {
        services.AddSingleton(new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        });
    }
}
