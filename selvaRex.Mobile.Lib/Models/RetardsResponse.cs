/*
 * Positional record bundling a version, a truncate flag, Retard updates and RetardKey deletions.
 */
using System;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record RetardsResponse(int Version, bool TruncateAndUpdate, IEnumerable<Retard> UpdateItems, IEnumerable<RetardKey> DeleteItems);
