/*
 * Serves both the query and the command interface from one list, and every method takes a single
 * lock so that no two calls interleave. Saves use optimistic versions: the caller sends the
 * version it last read, or 0 for a new item. Check compares that with the stored version and the
 * text length, and on success the version is raised and Put replaces the item in place or appends
 * it. Keyframes live inside their storyboard and change only through SaveKeyframe and
 * MoveKeyframe.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Queries;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards;

/// <summary>
/// Keeps the storyboards in memory, in the order first saved; they are gone when the process stops.
/// A keyframe list is replaced rather than changed, so a list already handed out is never changed
/// while it is being written.
/// </summary>
public sealed class StoryboardStore : IStoryboardQueries, IStoryboardCommands
{
public const int MaxTextLength = 2000;

readonly object _lock = new object();
readonly List<Storyboard> _storyboards = new List<Storyboard>();

public Task<IReadOnlyList<Storyboard>> All(CancellationToken token)
{
    lock (_lock)
    {
        // ToArray takes a snapshot of the list's order, but the storyboards in it are the stored
        // objects themselves.
        return Task.FromResult<IReadOnlyList<Storyboard>>(_storyboards.ToArray());
    }
}

public Task<Storyboard?> ByBinFolder(string binFolder, CancellationToken token)
{
    lock (_lock)
    {
        // The comparison is exact and case-sensitive, and the first match or null is returned.
        return Task.FromResult(_storyboards.Find(s => s.BinFolder == binFolder));
    }
}

public Task<Storyboard?> ByID(Guid id, CancellationToken token)
{
    lock (_lock)
    {
        return Task.FromResult(_storyboards.Find(s => s._id == id));
    }
}

public Task<Storyboard> Save(Storyboard storyboard, CancellationToken token)
{
    lock (_lock)
    {
        int index = _storyboards.FindIndex(s => s._id == storyboard._id);
        Storyboard? stored = index < 0 ? null : _storyboards[index];
        // A storyboard not yet stored counts as version 0, so a new one must be sent with version
        // 0, and sending 1 for an unknown id throws.
        Check("Storyboard", storyboard._id, storyboard.Version, stored?.Version ?? 0, storyboard.Text);

        // Keyframes change only through their own routes.
        storyboard.Keyframes = stored?.Keyframes ?? new List<Keyframe>();
        // A first save therefore stores version 1, and each accepted save adds one.
        storyboard.Version++;
        Put(_storyboards, index, storyboard);
        return Task.FromResult(storyboard);
    }
}

public Task Delete(Guid id, CancellationToken token)
{
    lock (_lock)
    {
        _storyboards.RemoveAll(s => s._id == id);
        return Task.CompletedTask;
    }
}

public Task<Keyframe> SaveKeyframe(Keyframe keyframe, CancellationToken token)
{
    lock (_lock)
    {
        Storyboard storyboard = _storyboards.Find(s => s._id == keyframe.StoryboardId)
            ?? throw new KeyNotFoundException($"There is no storyboard {keyframe.StoryboardId}.");
        List<Keyframe> keyframes = new List<Keyframe>(storyboard.Keyframes);
        int index = keyframes.FindIndex(k => k._id == keyframe._id);
        // Ids are looked up only within the named storyboard, so an id taken from another
        // storyboard counts as new here.
        Check("Keyframe", keyframe._id, keyframe.Version, index < 0 ? 0 : keyframes[index].Version, keyframe.Text);

        keyframe.Version++;
        Put(keyframes, index, keyframe);
        storyboard.Keyframes = keyframes;
        return Task.FromResult(keyframe);
    }
}

public Task MoveKeyframe(Guid keyframeId, int newIndex, CancellationToken token)
{
    lock (_lock)
    {
        // Only the keyframe id is given, so the owner is found by scanning the keyframes of every
        // storyboard.
        Storyboard storyboard = _storyboards.Find(s => s.Keyframes.Exists(k => k._id == keyframeId))
            ?? throw new KeyNotFoundException($"There is no keyframe {keyframeId}.");
        List<Keyframe> keyframes = new List<Keyframe>(storyboard.Keyframes);
        ArgumentOutOfRangeException.ThrowIfNegative(newIndex);
        // newIndex must lie in 0..Count-1, so with three keyframes an index of 3 throws.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(newIndex, keyframes.Count);

        int index = keyframes.FindIndex(k => k._id == keyframeId);
        Keyframe keyframe = keyframes[index];
        // Removing first and then inserting puts the keyframe at its final position, so moving the
        // third of [1,2,3] to 0 gives [3,1,2].
        keyframes.RemoveAt(index);
        keyframes.Insert(newIndex, keyframe);
        storyboard.Keyframes = keyframes;
        return Task.CompletedTask;
    }
}

/// <summary>
/// The version is checked before the length, so a stale save with overlong text reports the
/// conflict.
/// </summary>
static void Check(string kind, Guid id, int sent, int stored, string text)
{
    if (sent != stored)
    {
        throw new StoryboardChangedException($"{kind} {id} has changed: version {sent} was sent, {stored} is stored.");
    }

    if (text.Length > MaxTextLength)
    {
        throw new StoryboardTextTooLongException($"The text is longer than {MaxTextLength} characters.");
    }
}

// Replaces the item at index in its place, or adds it at the end when index is -1.
static void Put<T>(List<T> items, int index, T item)
{
    if (index < 0)
    {
        items.Add(item);
    }
    else
    {
        items[index] = item;
    }
}
}
