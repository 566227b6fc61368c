/*
 * Positional record bundling a version, a truncate flag, Absence updates and AbsenceKey deletions.
 */
using System;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record AbsencesResponse(int Version, bool TruncateAndUpdate, IEnumerable<Absence> UpdateItems, IEnumerable<AbsenceKey> DeleteItems);
