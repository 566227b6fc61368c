/*
 * A value-compared record that pairs an Id with a UId.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

public record MessageDtoKey
{
    public Guid Id { get; init; }
    public Guid UId { get; init; }
}
