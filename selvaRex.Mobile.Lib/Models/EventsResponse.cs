namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Measures that the Events<br/>
/// (date & event subscriptions) for the authenticated parent.<br/>
/// PARENTS_ONLY
/// </summary>
/// <param name="Version">
/// If Version is lower that 0, all data is deleted and items are updated with the provided data.<br/>
/// Else if higher than current version then an update is made, otherwise nothing happens.
/// </param>
/// <param name="UpdateItems">
/// Events to update/insert the records.<br/>
/// If null, no rows are updated.<br/>
/// It will update even if the Version is the same/old.
/// </param>
/// <param name="DeleteItems">
/// Id of the events to be deleted.<br/>
/// If null, no rows are deleted.<br/>
/// It will delete even if the Version is the same/old.<br/>
/// However, if <paramref name="Version"/> is lower that 0, Events are deleted and updated with <paramref name="UpdateItems"/>.
/// </param>
public record EventsResponse(int Version, IEnumerable<Event> UpdateItems, IEnumerable<Guid> DeleteItems);
