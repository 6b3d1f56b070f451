using System;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;

public sealed class Keyframe
{
public Guid _id { get; set; }
/// <summary>
/// The storyboard that this keyframe belongs to.
/// </summary>
public Guid StoryboardId { get; set; }
public string Text { get; set; } = string.Empty;
public int Version { get; set; }
}
