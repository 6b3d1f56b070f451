using System.Text.Json;

namespace TELTATRO.VideoProducerContext.Core.Http;

/// <summary>
/// The settings shared by every body, so that a client applying them reads and writes what the API does.
/// </summary>
public static class VideoProducerHttpJson
{
public static void Apply(JsonSerializerOptions options)
{
    options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
    options.PropertyNameCaseInsensitive = true;
}
}
