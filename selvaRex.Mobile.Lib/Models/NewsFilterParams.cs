/*
 * Carries news filter criteria: a search text and an Unread flag.
 */
namespace selvaRex.Mobile.Lib.Models;

public record NewsFilterParams(string Search, bool Unread);
