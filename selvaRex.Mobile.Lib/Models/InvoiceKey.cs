/*
 * Pairs an Id with a month number; Month stays settable after creation.
 */
using System;

namespace selvaRex.Mobile.Lib.Models
{
 public record InvoiceKey
 {
  public Guid Id { get; init; }
  public int Month { get; set; }
        
    }
}
