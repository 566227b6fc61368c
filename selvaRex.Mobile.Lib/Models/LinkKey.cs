/*
 * Pairs a link's Guid identity with its integer code; as a record, instances compare by value.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

public record LinkKey
{
    public Guid Id { get; init; }

    public int Code { get; set; }
}
