/*
 * Maps Notice and NoticeCategory into rows of the Notice and NoticeCategory tables. A notice
 * stores only its category's Code. A category stores its name in four language columns and
 * rebuilds a Language from them when read.
 */
namespace selvaRex.Mobile.Lib.Models;

[Table("Notice")]
public record NoticeDto
{
    public NoticeDto() { }

    public NoticeDto(Guid subscriptionId, Guid studentId, Notice m)
    {
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Code = m.Code;
        Date = m.Date;
        // A null category is stored as 0.
        Category = m.Category?.Code ?? 0;
        Content = m.Content;
        Unread = m.Unread;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    [Indexed]
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }
    public int Code { get; init; }
    public DateTime Date { get; init; }
    public int Category { get; init; }
    public string Content { get; init; }
    public bool Unread { get; init; }
}

[Table("NoticeCategory")]
public record NoticeCategoryDto
{
    public NoticeCategoryDto() { }

    public NoticeCategoryDto(NoticeCategory m)
    {
        Code = m.Code;
        // A null Name leaves all four columns null.
        NameFr = m.Name?.French;
        NameAr = m.Name?.Arabic;
        NameEn = m.Name?.English;
        NameEs = m.Name?.Spanish;
        Color = m.Color;
    }

    /// <summary>
    /// Code is the key, so categories with the same Code share one row.
    /// </summary>
    [PrimaryKey]
    public int Code { get; init; }
    public string? NameFr { get; init; }
    public string? NameAr { get; init; }
    public string? NameEn { get; init; }
    public string? NameEs { get; init; }
    public string? Color { get; init; }
    /// <summary>
    /// Built anew on every read, so changing the returned Language leaves the columns unchanged.
    /// </summary>
    public Language Name => new(NameFr, NameAr, NameEn, NameEs);
}
