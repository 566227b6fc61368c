/*
 * Holds one page of items with a total count. TotalSize is set apart from Items, so it can exceed
 * the page's count. Empty gives an empty sequence with a total of zero.
 */
using System.Collections.Generic;
using System.Linq;

namespace selvaRex.Mobile.Lib.Models;

public class VirtualizeResponse<T>
{
    public VirtualizeResponse() { }
    public VirtualizeResponse(IEnumerable<T> items, int totalSize)
    {
        Items = items;
        TotalSize = totalSize;
    }

    public IEnumerable<T> Items { get; set; }
    public int TotalSize { get; set; }

    public static VirtualizeResponse<T> Empty()
        => new(Enumerable.Empty<T>(), 0);
}
