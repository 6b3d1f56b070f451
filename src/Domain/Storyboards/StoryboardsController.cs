/*
 * Exposes storyboards and their keyframes over HTTP. Reads go to IStoryboardQueries and writes go
 * to IStoryboardCommands, and both are injected through the constructor. Lookups that return null
 * become 404 responses here. Exceptions thrown by the queries or commands are turned into problem
 * responses by the refusal filter on the class. The PUT actions treat the route id as
 * authoritative: they reject a body whose _id names a different record, then write the route id
 * onto the body before saving.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Queries;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace TELTATRO.VideoProducerContext.API.Domain.Storyboards;

#pragma warning disable BE010, BE011, BE012
/// <summary>
/// With StoreRefusalFilter applied, an ArgumentException, KeyNotFoundException or
/// StoryboardChangedException thrown by any action becomes a 400, 404 or 409 problem response
/// rather than a server error.
/// </summary>
[ApiController]
[StoreRefusalFilter]
public sealed class StoryboardsController : ControllerBase
{
readonly IStoryboardQueries _queries;
readonly IStoryboardCommands _commands;

public StoryboardsController(IStoryboardQueries queries, IStoryboardCommands commands)
{
    _queries = queries;
    _commands = commands;
}

[HttpGet("video-producer/storyboards")]
[ProducesResponseType<IReadOnlyList<Storyboard>>(StatusCodes.Status200OK)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
public async Task<IReadOnlyList<Storyboard>> GetAll(CancellationToken token)
    => await _queries.All(token);

/// <summary>
/// binFolder is read from the query string and passed through unchanged; this action does no check
/// of its own.
/// </summary>
[HttpGet("video-producer/storyboards/by-bin-folder")]
[ProducesResponseType<Storyboard>(StatusCodes.Status200OK)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status404NotFound)]
public async Task<ActionResult<Storyboard>> GetByBinFolder([FromQuery] string binFolder, CancellationToken token)
{
    Storyboard? storyboard = await _queries.ByBinFolder(binFolder, token);
    // A null lookup gives 404. Otherwise the Storyboard converts implicitly to ActionResult and is
    // sent with 200.
    return storyboard is null ? NotFound() : storyboard;
}

[HttpGet("video-producer/storyboards/{id:guid}")]
[ProducesResponseType<Storyboard>(StatusCodes.Status200OK)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status404NotFound)]
public async Task<ActionResult<Storyboard>> GetOne(Guid id, CancellationToken token)
{
    Storyboard? storyboard = await _queries.ByID(id, token);
    return storyboard is null ? NotFound() : storyboard;
}

[HttpPut("video-producer/storyboards/{id:guid}")]
[ProducesResponseType<Storyboard>(StatusCodes.Status200OK)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status400BadRequest)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status409Conflict)]
public async Task<ActionResult<Storyboard>> Put(Guid id, [FromBody] Storyboard storyboard, CancellationToken token)
{
    // Guid.Empty in the body means no id was given and is accepted. With route id X, a body _id of
    // X or empty proceeds, while any other value gets a 400.
    if (storyboard._id != Guid.Empty && storyboard._id != id)
    {
        return Problem(statusCode: StatusCodes.Status400BadRequest,
            detail: "The _id in the body is not the _id in the address");
    }

    // Overwriting the body id means Save always sees the route id, even when the body left it
    // empty.
    storyboard._id = id;
    // The saved storyboard returned by Save becomes the 200 body. A StoryboardChangedException
    // from Save reaches the client as the 409 declared above, through the filter.
    return await _commands.Save(storyboard, token);
}

[HttpDelete("video-producer/storyboards/{id:guid}")]
[ProducesResponseType(StatusCodes.Status204NoContent)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
public async Task<NoContentResult> Delete(Guid id, CancellationToken token)
{
    // No existence check is made here. The response is 204 unless Delete throws, in which case the
    // filter's mapping applies.
    await _commands.Delete(id, token);
    return NoContent();
}

[HttpPut("video-producer/keyframes/{id:guid}")]
[ProducesResponseType<Keyframe>(StatusCodes.Status200OK)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status400BadRequest)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status404NotFound)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status409Conflict)]
public async Task<ActionResult<Keyframe>> PutKeyframe(Guid id, [FromBody] Keyframe keyframe, CancellationToken token)
{
    // Same id rule as Put: an empty body _id takes the route id, and a differing one gets a 400.
    if (keyframe._id != Guid.Empty && keyframe._id != id)
    {
        return Problem(statusCode: StatusCodes.Status400BadRequest,
            detail: "The _id in the body is not the _id in the address");
    }

    keyframe._id = id;
    // Refusals from SaveKeyframe surface through the filter, not through this return value.
    return await _commands.SaveKeyframe(keyframe, token);
}

[HttpPut("video-producer/keyframes/{id:guid}/position")]
[ProducesResponseType(StatusCodes.Status204NoContent)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status401Unauthorized)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status403Forbidden)]
[ProducesResponseType<ProblemDetails>(StatusCodes.Status404NotFound)]
public async Task<ActionResult> PutKeyframePosition(Guid id, [FromBody] int newIndex, CancellationToken token)
{
    // newIndex is a bare JSON number with no range check here, so bounds are left to MoveKeyframe.
    // If it throws ArgumentOutOfRangeException, the filter gives a 400 with the generic title and
    // no detail.
    await _commands.MoveKeyframe(id, newIndex, token);
    return NoContent();
}
}
#pragma warning restore BE010, BE011, BE012
