namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents an invoice model with month and amount information.
/// </summary>
public record InvoiceModel
{
    /// <summary>
    /// Gets the month of the invoice.
    /// </summary>
    public int Month { get; init; }

    /// <summary>
    /// Gets the amount of the invoice.
    /// </summary>
    public decimal Amount { get; init; }

    public bool Paid { get; init; }

    /// <summary>
    /// Month must be 1 to 12 or DateTime throws. The year is arbitrary; the name follows the
    /// current culture.
    /// </summary>
    public string MonthName => new DateTime(2020, Month, 1).ToString("MMMM");
}
