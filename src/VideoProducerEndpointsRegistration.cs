/*
 * Registers MVC controllers from the assembly holding StoryboardsController and applies the shared
 * VideoProducerHttpJson settings to their serializer options. The IMvcBuilder is returned so
 * callers can chain further setup.
 */
using TELTATRO.VideoProducerContext.Core.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.VideoProducerContext.API;

public static class VideoProducerEndpointsRegistration
{
public static IMvcBuilder AddVideoProducerEndpoints(this IServiceCollection services)
{
    return services
        .AddControllers()
        .AddApplicationPart(typeof(Domain.Storyboards.StoryboardsController).Assembly)
        .AddJsonOptions(options => VideoProducerHttpJson.Apply(options.JsonSerializerOptions));
}
}
