/*
 * Drives the API end to end over HTTP, saving storyboards and keyframes with PUT to addresses that
 * carry their ids, then reading them back and checking the status code of each refusal. The
 * helpers at the bottom build every request with the shared JSON settings so that bodies match the
 * API's naming. One test calls the exception filter directly on a hand-made context instead of
 * going through a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using TELTATRO.VideoProducerContext.API.Domain;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;
using TELTATRO.VideoProducerContext.Core.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Xunit;

namespace TELTATRO.VideoProducerContext.API.Tests;

/// <summary>
/// Each test starts the real program anew, so each has an empty store.
/// </summary>
public sealed class StoryboardsApiTests : IDisposable
{
/// <summary>
/// Ids and sub-paths are appended directly, so the trailing slash is needed.
/// </summary>
const string Storyboards = "video-producer/storyboards/";
const string Keyframes = "video-producer/keyframes/";

/// <summary>
/// Camel-case names with case-insensitive reading, the same as the API applies.
/// </summary>
static readonly JsonSerializerOptions Json = JsonWithSharedSettings();

readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>();
readonly HttpClient _client;

public StoryboardsApiTests()
{
    // The client talks to the in-process server that the factory hosts.
    _client = _factory.CreateClient();
}

public void Dispose() => _factory.Dispose();

[Fact]
public async Task ListKeepsTheOrderFirstSaved()
{
    Storyboard first = await SaveNew("a");
    Storyboard second = await SaveNew("b");
    // Version 1 is the version the first save returned, so this update is accepted and must not
    // move the storyboard within the list.
    await Save(new Storyboard { _id = first._id, BinFolder = "a", Text = "again", Version = 1 });

    List<Storyboard> all = (await _client.GetFromJsonAsync<List<Storyboard>>("video-producer/storyboards", Json))!;

    Assert.Equal(new[] { first._id, second._id }, all.Select(s => s._id));
    Assert.Equal("again", all[0].Text);
}

[Fact]
public async Task FindsByBinFolder()
{
    Storyboard saved = await SaveNew("shots/day-1");

    Storyboard? found = await _client.GetFromJsonAsync<Storyboard>(Storyboards + "by-bin-folder?binFolder=shots/day-1", Json);

    Assert.Equal(saved._id, found!._id);
    // A folder that differs only in case is not found, and a missing query parameter is a bad
    // request.
    Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(Storyboards + "by-bin-folder?binFolder=Shots/day-1")).StatusCode);
    Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync(Storyboards + "by-bin-folder")).StatusCode);
}

[Fact]
public async Task GetsOneById()
{
    Storyboard saved = await SaveNew("a");

    Storyboard? found = await Get(saved._id);

    Assert.Equal("t", found!.Text);
    // An unknown id answers 404 rather than an empty body.
    Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(Storyboards + Guid.NewGuid())).StatusCode);
}

[Fact]
public async Task SaveCountsVersionsAndRefusesWhatBreaksTheRules()
{
    Guid id = Guid.NewGuid();
    // The body carries no id, so the id comes from the address, and a first save yields version 1.
    Storyboard saved = await Save(new Storyboard { BinFolder = "a", Text = "t" }, id);
    Assert.Equal(id, saved._id);
    Assert.Equal(1, saved.Version);

    // A body id that differs from the address is refused with 400.
    HttpResponseMessage otherId = await Put(Storyboards + id, new Storyboard { _id = Guid.NewGuid(), BinFolder = "a", Text = "t", Version = 1 });
    Assert.Equal(HttpStatusCode.BadRequest, otherId.StatusCode);

    // Version 0 is stale once version 1 is stored, and that answers 409.
    HttpResponseMessage stale = await Put(Storyboards + id, new Storyboard { BinFolder = "a", Text = "t", Version = 0 });
    Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);

    // 2001 characters is one over the store's limit, and both the title and the detail of the
    // problem name that limit.
    HttpResponseMessage tooLong = await Put(Storyboards + id, new Storyboard { BinFolder = "a", Text = new string('x', 2001), Version = 1 });
    ProblemDetails? problem = await tooLong.Content.ReadFromJsonAsync<ProblemDetails>(Json);
    Assert.Equal(HttpStatusCode.BadRequest, tooLong.StatusCode);
    Assert.Contains("2000", problem!.Title);
    Assert.Contains("2000", problem.Detail);
}

[Fact]
public async Task DeleteRemovesTheStoryboard()
{
    Storyboard saved = await SaveNew("a");

    Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteAsync(Storyboards + saved._id)).StatusCode);
    Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(Storyboards + saved._id)).StatusCode);
}

[Fact]
public async Task SavedKeyframeShowsInItsStoryboardAndOutlivesAStoryboardSave()
{
    Storyboard storyboard = await SaveNew("a");
    Keyframe keyframe = await SaveKeyframe(storyboard._id, "k");
    // Saving the storyboard after adding a keyframe must keep the keyframe.
    await Save(new Storyboard { _id = storyboard._id, BinFolder = "a", Text = "t2", Version = 1 });

    Storyboard? found = await Get(storyboard._id);
    Assert.Equal(keyframe._id, Assert.Single(found!.Keyframes)._id);

    // Saving a keyframe for an unknown storyboard answers 404.
    HttpResponseMessage unknown = await Put(Keyframes + Guid.NewGuid(), new Keyframe { StoryboardId = Guid.NewGuid(), Text = "k" });
    Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);

    HttpResponseMessage stale = await Put(Keyframes + keyframe._id, new Keyframe { StoryboardId = storyboard._id, Text = "k", Version = 0 });
    Assert.Equal(HttpStatusCode.Conflict, stale.StatusCode);
}

[Fact]
public async Task MovesAKeyframe()
{
    Storyboard storyboard = await SaveNew("a");
    Keyframe first = await SaveKeyframe(storyboard._id, "1");
    Keyframe second = await SaveKeyframe(storyboard._id, "2");
    Keyframe third = await SaveKeyframe(storyboard._id, "3");

    Assert.Equal(HttpStatusCode.NoContent, (await Put(Keyframes + third._id + "/position", 0)).StatusCode);

    Storyboard? found = await Get(storyboard._id);
    Assert.Equal(new[] { third._id, first._id, second._id }, found!.Keyframes.Select(k => k._id));

    Assert.Equal(HttpStatusCode.NotFound, (await Put(Keyframes + Guid.NewGuid() + "/position", 0)).StatusCode);

    // Index 3 equals the count of three keyframes and so is out of range, and the 400 then carries
    // the filter's fixed title and no detail.
    HttpResponseMessage outOfRange = await Put(Keyframes + third._id + "/position", 3);
    ProblemDetails? problem = await outOfRange.Content.ReadFromJsonAsync<ProblemDetails>(Json);
    Assert.Equal(HttpStatusCode.BadRequest, outOfRange.StatusCode);
    Assert.Equal(StoreRefusalFilterAttribute.BadRequestTitle, problem!.Title);
    Assert.Null(problem.Detail);
}

[Fact]
public void FilterGivesAPlainArgumentExceptionItsMessageAndLeavesUnmappedOnesAlone()
{
    // The message of a plain ArgumentException becomes both the title and the detail, unlike the
    // range error above.
    ProblemDetails plain = Refused(new ArgumentException("Bad value."))!;
    Assert.Equal("Bad value.", plain.Title);
    Assert.Equal("Bad value.", plain.Detail);

    // The filter sets no result for an exception it does not map, so Refused returns null.
    Assert.Null(Refused(new InvalidOperationException("Broken.")));
}

/// <summary>
/// Runs the filter against a bare context whose services come from the running app, and returns the
/// ProblemDetails it set, or null.
/// </summary>
ProblemDetails? Refused(Exception exception)
{
    HttpContext http = new DefaultHttpContext { RequestServices = _factory.Services };
    ExceptionContext context = new ExceptionContext(
        new ActionContext(http, new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>())
    {
        Exception = exception
    };

    new StoreRefusalFilterAttribute().OnException(context);

    return (context.Result as ObjectResult)?.Value as ProblemDetails;
}

/// <summary>
/// A new storyboard is sent with version 0 and the text "t", which GetsOneById expects back.
/// </summary>
Task<Storyboard> SaveNew(string binFolder) => Save(new Storyboard { _id = Guid.NewGuid(), BinFolder = binFolder, Text = "t" });

Task<Storyboard?> Get(Guid id) => _client.GetFromJsonAsync<Storyboard>(Storyboards + id, Json);

/// <summary>
/// address lets the URL id differ from the body's, as when the body has no id, and
/// EnsureSuccessStatusCode makes any refusal fail the test.
/// </summary>
async Task<Storyboard> Save(Storyboard storyboard, Guid? address = null)
{
    HttpResponseMessage response = await Put(Storyboards + (address ?? storyboard._id), storyboard);
    response.EnsureSuccessStatusCode();
    return (await response.Content.ReadFromJsonAsync<Storyboard>(Json))!;
}

async Task<Keyframe> SaveKeyframe(Guid storyboardId, string text)
{
    // Each call sends a fresh id with version 0, so the store appends the keyframe after the
    // existing ones.
    HttpResponseMessage response = await Put(Keyframes + Guid.NewGuid(), new Keyframe { StoryboardId = storyboardId, Text = text });
    response.EnsureSuccessStatusCode();
    return (await response.Content.ReadFromJsonAsync<Keyframe>(Json))!;
}

Task<HttpResponseMessage> Put<T>(string address, T body) => _client.PutAsJsonAsync(address, body, Json);

/// <summary>
/// Applies the same settings the API uses, so that property names read and write the same way.
/// </summary>
static JsonSerializerOptions JsonWithSharedSettings()
{
    JsonSerializerOptions options = new JsonSerializerOptions();
    VideoProducerHttpJson.Apply(options);
    return options;
}
}
