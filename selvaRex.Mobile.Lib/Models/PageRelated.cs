/*
 * Pairs an optional navigation route string with an optional page type.
 */
namespace selvaRex.Mobile.Lib.Models;

public record PageRelated(string? PageRoute, Type? PageType);
