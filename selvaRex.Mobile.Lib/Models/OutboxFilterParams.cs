/*
 * Carries outbox filter criteria, which hold only a search text.
 */
namespace selvaRex.Mobile.Lib.Models;

public record OutboxFilterParams(string Search);
