/*
 * Pairs a version number with payment summaries and payment histories in one immutable record.
 */
namespace selvaRex.Mobile.Lib.Models;

public record InvoicesResponse(int Version, IEnumerable<PaymentSummary> Summaries, IEnumerable<PaymentHistory> Histories);
