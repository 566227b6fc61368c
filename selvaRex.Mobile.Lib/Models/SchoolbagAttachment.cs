/*
 * Immutable record pairing a Guid with a name, compared by value.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagAttachment
{
    public Guid Id { get; init; }
    public string Name { get; init; }
}
