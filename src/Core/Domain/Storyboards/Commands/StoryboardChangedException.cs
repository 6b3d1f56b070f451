using System;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;

/// <summary>
/// The version sent is not the one stored: someone else saved in between.
/// </summary>
public sealed class StoryboardChangedException : Exception
{
public StoryboardChangedException(string message) : base(message)
{
}
}
