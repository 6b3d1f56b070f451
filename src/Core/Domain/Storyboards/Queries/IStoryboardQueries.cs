/*
 * Declares the read side of storyboard storage: listing every storyboard, or finding one by bin
 * folder or by id, with null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Model;

namespace TELTATRO.VideoProducerContext.Core.Domain.Storyboards.Queries;

public interface IStoryboardQueries
{
Task<IReadOnlyList<Storyboard>> All(CancellationToken token);
Task<Storyboard?> ByBinFolder(string binFolder, CancellationToken token);
Task<Storyboard?> ByID(Guid id, CancellationToken token);
}
