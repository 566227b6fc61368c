/*
 * Defines the SQLite table records for a student and for extra-data entries tied to a
 * subscription, or to one child within a subscription. The two extra-data records flatten an
 * ExtraData value's code, value, and four-language name and description into plain columns, so
 * each row is stored without nested objects. Both extra-data records have an empty constructor
 * next to the mapping one.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Student")]
public record StudentDto
{
    /// <summary>
    /// Id alone is the primary key. StudentId and SubscriptionId are ordinary columns, so
    /// uniqueness is enforced only on Id.
    /// </summary>
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public Guid SubscriptionId { get; init; }
    public string FirstName { get; init; }
    public string LastName { get; init; }
    public string ArabicFirstName { get; init; }
    public string ArabicLastName { get; init; }
    public DateTime? BirthDate { get; init; }
    /// <summary>
    /// sqlite-net stores a byte array as a blob column.
    /// </summary>
    public byte[] Photo { get; init; }
    public long Matricule { get; init; }
    public string MassarCode { get; init; }
    public string Classe { get; init; }
    public string NiveauCode { get; init; }
    public string Niveau { get; init; }
}

[Table("SubscriptionExtraData")]
public record SubscriptionExtraDataDto
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public int Code { get; init; }
    public string NameFr { get; init; }
    public string NameAr { get; init; }
    public string NameEn { get; init; }
    public string NameSp { get; init; }
    public string DescriptionFr { get; init; }
    public string DescriptionAr { get; init; }
    public string DescriptionEn { get; init; }
    public string DescriptionSp { get; init; }
    public string Value { get; init; }

    /// <summary>
    /// This empty constructor lets the library create an instance before filling properties from a
    /// row when reading.
    /// </summary>
    public SubscriptionExtraDataDto()
    {
        
    }
    
    public SubscriptionExtraDataDto(Guid subscriptionId, ExtraData data)
    {
        // A new Guid is made on every construction. Mapping the same ExtraData twice therefore
        // gives two rows with different keys rather than one replaced row.
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        Code = data.Code;
        // Name and Description are read without null checks, so a null Name or Description throws
        // here.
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

[Table("ChildExtraData")]
public record ChildExtraDataDto
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public Guid ChildId { get; init; }
    public int Code { get; init; }
    public string NameFr { get; init; }
    public string NameAr { get; init; }
    public string NameEn { get; init; }
    public string NameSp { get; init; }
    public string DescriptionFr { get; init; }
    public string DescriptionAr { get; init; }
    public string DescriptionEn { get; init; }
    public string DescriptionSp { get; init; }
    public string Value { get; init; }

    public ChildExtraDataDto()
    {
        
    }
    
    public ChildExtraDataDto(Guid subscriptionId, Guid childId, ExtraData data)
    {
        // As with subscription extra data, each construction gets a fresh key. ChildId is what
        // ties the row to one child.
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        ChildId = childId;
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
