/*
 * Carries notification filter criteria: a search text and an Unread flag.
 */
namespace selvaRex.Mobile.Lib.Models;

public record NotificationFilterParams(string Search, bool Unread);
