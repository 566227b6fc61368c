/*
 * Immutable batch descriptor holding an identifier, an index and a count.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

public class BatchProcessing
{
    public Guid Id { get; init; }

    public int Index {  get; init; }

    public int Count { get; init; }
}
