/*
 * Positional record bundling a version, a truncate flag, Transcript updates and TranscriptKey
 * deletions.
 */
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record TranscriptsResponse(int Version, bool TruncateAndUpdate, IEnumerable<Transcript> UpdateItems, IEnumerable<TranscriptKey> DeleteItems);
