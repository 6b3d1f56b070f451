/*
 * Signals saved text over the length limit, as a kind of ArgumentException.
 */
using System;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Commands;

public sealed class StoryboardTextTooLongException : ArgumentException
{
public StoryboardTextTooLongException(string message) : base(message)
{
}
}
