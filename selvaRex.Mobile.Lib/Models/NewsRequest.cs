namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Request to get the news with subscriptions.<br/>
/// If Version is bigger than current the it will get the news from the version forward,<br/>
/// otherwise it will get last 20 news from the supplied filters.
/// </summary>
/// <param name="Version">The Version of the logged principal.</param>
/// <param name="Subscriptions">The subscriptions to filter the news with.</param>
public record NewsRequest(int Version, IEnumerable<Guid> Subscriptions);
