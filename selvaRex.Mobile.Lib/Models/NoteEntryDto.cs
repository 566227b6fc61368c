/*
 * Maps the Note and PaymentHistory models into rows of the Note and Payment_history tables, each
 * with a local Guid key and an index on SubscriptionId. NoteDto reduces its nested references to
 * integer codes. NoteKey groups those codes with Year into one composite value.
 */
namespace selvaRex.Mobile.Lib.Models;

[Table("Note")]
public record NoteDto
{
    public NoteDto() { }

    public NoteDto(Guid subscriptionId, Guid studentId, Note m)
    {
        // NoteDto has no constructor that takes an id, so each mapping gets a new key, and mapping
        // a note again adds a second row.
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Year = m.Year;
        // A null Periode, Examen, Controle or Matiere is stored as 0, so a stored 0 cannot be told
        // apart from a missing reference.
        Periode = m.Periode?.Code ?? 0;
        Examen = m.Examen?.Code ?? 0;
        Controle = m.Controle?.Code ?? 0;
        Matiere = m.Matiere?.Code ?? 0;
        ControleOrder = m.ControleOrder;
        Value = m.Value;
        Appreciation = m.Appreciation;
        Unread = m.Unread;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    [Indexed]
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }
    public string Year { get; init; }
    public int Periode { get; init; }
    public int Examen { get; init; }
    public int Controle { get; init; }
    public int Matiere { get; init; }
    /// <summary>
    /// ControleOrder and Value stay nullable, so a missing mark is stored as null rather than 0,
    /// unlike the codes above.
    /// </summary>
    public int? ControleOrder { get; init; }
    public decimal? Value { get; init; }
    public string Appreciation { get; init; }
    public bool Unread { get; init; }
}

/// <summary>
/// Record equality compares all five fields, so two keys match only when Year and every code agree.
/// </summary>
public record NoteKey(string Year, int Periode, int Examen, int Controle, int Matiere);

[Table("Payment_history")]
public record PaymentHistoryDto
{
    public PaymentHistoryDto() { }

    public PaymentHistoryDto(Guid subscriptionId, PaymentHistory m) : this(Guid.NewGuid(), subscriptionId, m) { }

    public PaymentHistoryDto(Guid id, Guid subscriptionId, PaymentHistory m)
    {
        Id = id;
        SubscriptionId = subscriptionId;
        // UId is copied from the model and is separate from the local Id key.
        UId = m.UId;
        Date = m.Date;
        Amount = m.Amount;
        ReceiptNumber = m.ReceiptNumber;
        Unread = m.Unread;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    [Indexed]
    public Guid SubscriptionId { get; init; }
    public Guid UId { get; init; }
    public DateTime Date { get; init; }
    public decimal Amount { get; init; }
    public string ReceiptNumber { get; init; }
    public bool Unread { get; init; }
}
