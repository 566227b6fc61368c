/*
 * Describes one window of a virtualized fetch (a start index, an item limit and a cancellation
 * token), and the generic form adds caller-defined parameters. Both generic constructors pass the
 * window and token to the base constructor.
 */
using System.Threading;

namespace selvaRex.Mobile.Lib.Models;

public class VirtualizeRequest
{
    public VirtualizeRequest() { }
    public VirtualizeRequest(int startIndex, int limit, CancellationToken cancellationToken)
    {
        StartIndex = startIndex;
        Limit = limit;
        CancellationToken = cancellationToken;
    }

    public int StartIndex { get; set; }
    public int Limit { get; set; }
    public CancellationToken CancellationToken { get; set; }
}

public class VirtualizeRequest<T> : VirtualizeRequest
{
    /// <summary>
    /// Params stays at default(T) here, and the token defaults to none.
    /// </summary>
    public VirtualizeRequest(int startIndex, int limit, CancellationToken cancellationToken = default) : base(startIndex, limit, cancellationToken) { }
    public VirtualizeRequest(int startIndex, int limit, T @params, CancellationToken cancellationToken) : base(startIndex, limit, cancellationToken) => Params = @params;

    public T Params { get; set; }
}
