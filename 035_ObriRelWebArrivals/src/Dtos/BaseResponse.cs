/*
 * Holds only the success flag of a server reply, mapped from the JSON field "success".
 */
using System.Text.Json.Serialization;

namespace ObriRel.WebArrivals.Dtos;

public record BaseResponse(
    [property: JsonPropertyName("success")]
    bool Success
);
