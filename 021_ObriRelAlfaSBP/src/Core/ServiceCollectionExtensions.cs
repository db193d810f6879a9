/*
 * Registers one shared JsonSerializerOptions that maps camelCase property names and omits null
 * values when writing; BankApiClient uses it to deserialize bank replies.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace ObriRel.AlfaSBP.Core
{
    public static class ServiceCollectionExtensions
    {
        public static void AddJsonOptions(this IServiceCollection services)
        {
            services.AddSingleton(new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            });
        }
    }
}
