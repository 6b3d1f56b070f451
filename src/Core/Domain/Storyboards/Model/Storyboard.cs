/*
 * Holds one storyboard: its id, bin folder, text, a version raised on each save, and its keyframes
 * in order.
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;

public sealed class Storyboard
{
public Guid _id { get; set; }
public string BinFolder { get; set; } = string.Empty;
public string Text { get; set; } = string.Empty;
public int Version { get; set; }
public List<Keyframe> Keyframes { get; set; } = new List<Keyframe>();
}
