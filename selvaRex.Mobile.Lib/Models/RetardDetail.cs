/*
 * A date, course, teacher and minute count, each set only at initialization.
 */
using System;

namespace selvaRex.Mobile.Lib.Models;

public record RetardDetail
{
    public DateTime Date { get; init; }
    public string Course { get; init; }
    public string Teacher { get; init; }
    public int Minutes { get; init; }
}
