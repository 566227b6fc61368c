/*
 * Pairs a version number with a sequence of link models in one immutable record.
 */
namespace selvaRex.Mobile.Lib.Models;

public record  LinksResponse(int Version, IEnumerable<LinkModel> Links);
