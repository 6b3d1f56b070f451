/*
 * Declares the write side of storyboard storage: saving storyboards and keyframes, deleting a
 * storyboard and moving a keyframe within its storyboard, each awaitable and cancellable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;

public interface IStoryboardCommands
{
Task<Storyboard> Save(Storyboard storyboard, CancellationToken token);
Task Delete(Guid id, CancellationToken token);
Task<Keyframe> SaveKeyframe(Keyframe keyframe, CancellationToken token);
Task MoveKeyframe(Guid keyframeId, int newIndex, CancellationToken token);
}
