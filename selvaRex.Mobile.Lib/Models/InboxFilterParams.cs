/*
 * Carries inbox filter criteria: a search text and an Unread flag.
 */
namespace selvaRex.Mobile.Lib.Models;

public record InboxFilterParams(string Search, bool Unread);
