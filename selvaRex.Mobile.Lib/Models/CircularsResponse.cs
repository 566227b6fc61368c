/*
 * Bundles a version number, a truncate flag, circulars to update and integer ids to delete.
 */
namespace selvaRex.Mobile.Lib.Models;

public record CircularsResponse(int Version, bool TruncateAndUpdate, IEnumerable<Circular> UpdateItems, IEnumerable<int> DeleteItems);
