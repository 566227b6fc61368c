/*
 * Positional record bundling a version, a truncate flag, Notice updates and NoticeKey deletions.
 */
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record NoticesResponse(int Version, bool TruncateAndUpdate, IEnumerable<Notice> UpdateItems, IEnumerable<NoticeKey> DeleteItems);
