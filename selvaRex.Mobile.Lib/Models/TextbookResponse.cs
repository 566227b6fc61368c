namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Measures that the Textbook<br/>
/// for the authenticated parent.<br/>
/// PARENTS_ONLY
/// </summary>
/// <param name="Version">
/// If Version is lower that 0, all data is deleted and items are updated with the provided data.<br/>
/// Else if higher than current version then an update is made, otherwise nothing happens.
/// </param>
/// <param name="TruncateAndUpdate">
/// If <see langword="true"/>, all data is deleted and Items are updated with the provided data.<br/>
/// This overrides both <paramref name="DeleteItems"/>.
/// </param>
/// <param name="UpdateItems">
/// Textbooks items to update/insert the records.<br/>
/// If null, no rows are updated.<br/>
/// It will update even if the Version is the same/old.
/// </param>
/// <param name="DeleteItems">
/// Id of the textbooks to be deleted.<br/>
/// If null, no rows are deleted.<br/>
/// It will delete even if the Version is the same/old.<br/>
/// However, if <paramref name="Version"/> is lower that 0, Textbooks are deleted and updated with <paramref name="UpdateItems"/>.
/// </param>
public record TextbookResponse(int Version, bool TruncateAndUpdate, IEnumerable<Textbook> UpdateItems, IEnumerable<TextbookKey> DeleteItems);
