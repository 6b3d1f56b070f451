/*
 * Starts the web API and registers one store instance as both the query and the command singleton,
 * so reads see what writes stored, then maps the controllers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.VideoProducerContext.API;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Queries;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
StoryboardStore store = new StoryboardStore();
builder.Services.AddSingleton<IStoryboardQueries>(store);
builder.Services.AddSingleton<IStoryboardCommands>(store);
builder.Services.AddVideoProducerEndpoints();

WebApplication app = builder.Build();
app.MapControllers();
app.Run();
