/*
 * Immutable request for Count items from StartIndex, with cancellation.
 */
using System.Threading;

namespace selvaRex.Mobile.Lib.Models;

public record VirtializeItemsProviderRequest(int StartIndex, int Count, CancellationToken CancellationToken);
