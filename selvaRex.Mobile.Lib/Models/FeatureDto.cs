/*
 * Row shape of the SQLite "Feature" table: a feature tied to a user and a subscription, with a
 * numeric code, a sort order, and title and description text stored as one column per language.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Feature")]
public record FeatureDto()
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid UserId { get; init; }
    public int Code { get; init; }
    public Guid SubscriptionId { get; init; }
    public string TitleFr { get; init; }
    public string DescriptionFr { get; init; }
    public string TitleAr { get; init; }
    public string DescriptionAr { get; init; }
    public string TitleEn { get; init; }
    public string DescriptionEn { get; init; }
    public string TitleEs { get; init; }
    public string DescriptionEs { get; init; }
    public int Order { get; init; }
    /// <summary>
    /// Builds a new Language on each read from the per-language columns, passed in French, Arabic,
    /// English, Spanish order.
    /// </summary>
    public Language Title => new(TitleFr, TitleAr, TitleEn, TitleEs);
    public Language Description => new(DescriptionFr, DescriptionAr, DescriptionEn, DescriptionEs);
}
