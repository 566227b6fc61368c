/*
 * Flattens an ExtraData entry for a teacher into one SQLite row, copying its code, value and
 * four-language name and description into separate columns.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("TeacherExtraData")]
public record TeacherExtraDataDto
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public Guid TeacherId { get; init; }
    public int Code { get; init; }
    public string? NameFr { get; init; }
    public string? NameAr { get; init; }
    public string? NameEn { get; init; }
    public string? NameSp { get; init; }
    public string? DescriptionFr { get; init; }
    public string? DescriptionAr { get; init; }
    public string? DescriptionEn { get; init; }
    public string? DescriptionSp { get; init; }
    public string? Value { get; init; }

    /// <summary>
    /// The sqlite-net library builds rows through a parameterless constructor, so one must exist
    /// alongside the mapping constructor.
    /// </summary>
    public TeacherExtraDataDto() { }

    public TeacherExtraDataDto(Guid subscriptionId, Guid teacherId, ExtraData data)
    {
        // Each call generates a fresh Id, so mapping the same ExtraData twice yields two distinct
        // rows, not a replacement.
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        TeacherId = teacherId;
        Code = data.Code;
        NameFr = data.Name.French;
        NameAr = data.Name.Arabic;
        NameEn = data.Name.English;
        NameSp = data.Name.Spanish;
        DescriptionFr = data.Description.French;
        DescriptionAr = data.Description.Arabic;
        DescriptionEn = data.Description.English;
        DescriptionSp = data.Description.Spanish;
        Value = data.Value;
    }
}
