/*
 * Maps one link to a row of the SQLite table Links, flattening the multilingual texts of a
 * LinkModel into one column per language: French, Arabic, English and Spanish. Both creating
 * constructors copy every field from the model and differ only in whether the Id is supplied or
 * freshly generated. Update later rewrites the content columns of an existing row. Id, Code and
 * SubscriptionId are init-only, so Update leaves them fixed, and Unread is taken from the model
 * only at creation.
 */
using System;
using System.Text.Json.Serialization;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Links")]
public record LinksDto
{
    /// <summary>
    /// Primary key of the row; init-only, so only a constructor, an object initializer or a
    /// with-expression can set it.
    /// </summary>
    [PrimaryKey] public Guid Id { get; init; }

    public int Code { get; init; }
    public Guid SubscriptionId { get; init; }

    /// <summary>
    /// Numeric code of the category; the four name columns below hold its translated names as
    /// copied at the last create or update.
    /// </summary>
    public int Category { get; set; }
    public string CategoryFr { get; set; }
    public string CategoryAr { get; set; }
    public string CategoryEn { get; set; }
    public string CategoryEs { get; set; }

    public string TitleFr { get; set; }
    public string TitleAr { get; set; }
    public string TitleEn { get; set; }
    public string TitleEs { get; set; }

    public string SubTitleFr { get; set; }
    public string SubTitleAr { get; set; }
    public string SubTitleEn { get; set; }
    public string SubTitleEs { get; set; }

    public string DescriptionFr { get; set; }
    public string DescriptionAr { get; set; }
    public string DescriptionEn { get; set; }
    public string DescriptionEs { get; set; }

    public byte[] Picture { get; set; }
    public string Url { get; set; }
    public bool Unread { get; set; }

    /// <summary>
    /// Parameterless constructor for building instances without a model, such as when the SQLite
    /// mapper reads rows.
    /// </summary>
    public LinksDto() { }

    // Create 
    public LinksDto(Guid id, Guid subscriptionId, LinkModel model)
    {
        // Unlike the other constructor, this one lets the caller choose the Id, for example one
        // already stored for this link.
        Id = id;
        Code = model.Code;
        SubscriptionId = subscriptionId;
        Category = model.Category.Code;
        CategoryFr = model.Category.Name[LangEnum.French];
        CategoryAr = model.Category.Name[LangEnum.Arabic];
        CategoryEn = model.Category.Name[LangEnum.English];
        CategoryEs = model.Category.Name[LangEnum.Spanish];
        TitleFr = model.Title[LangEnum.French];
        TitleAr = model.Title[LangEnum.Arabic];
        TitleEn = model.Title[LangEnum.English];
        TitleEs = model.Title[LangEnum.Spanish];
        // SubTitle and Description are read with ?[], so when either is null all four of its
        // columns become null; Category and Title have no such guard, and a null one throws.
        SubTitleFr = model.SubTitle?[LangEnum.French];
        SubTitleAr = model.SubTitle?[LangEnum.Arabic];
        SubTitleEn = model.SubTitle?[LangEnum.English];
        SubTitleEs = model.SubTitle?[LangEnum.Spanish];
        DescriptionFr = model.Description?[LangEnum.French];
        DescriptionAr = model.Description?[LangEnum.Arabic];
        DescriptionEn = model.Description?[LangEnum.English];
        DescriptionEs = model.Description?[LangEnum.Spanish];
        Picture = model.Picture;
        Url = model.Url;
        Unread = model.Unread;
    }

    public LinksDto(Guid subscriptionId, LinkModel model)
    {
        // Each call makes a new Guid, so building twice from the same model yields two rows with
        // different keys.
        Id = Guid.NewGuid();
        Code = model.Code;
        SubscriptionId = subscriptionId;
        Category = model.Category.Code;
        CategoryFr = model.Category.Name[LangEnum.French];
        CategoryAr = model.Category.Name[LangEnum.Arabic];
        CategoryEn = model.Category.Name[LangEnum.English];
        CategoryEs = model.Category.Name[LangEnum.Spanish];
        TitleFr = model.Title[LangEnum.French];
        TitleAr = model.Title[LangEnum.Arabic];
        TitleEn = model.Title[LangEnum.English];
        TitleEs = model.Title[LangEnum.Spanish];
        SubTitleFr = model.SubTitle?[LangEnum.French];
        SubTitleAr = model.SubTitle?[LangEnum.Arabic];
        SubTitleEn = model.SubTitle?[LangEnum.English];
        SubTitleEs = model.SubTitle?[LangEnum.Spanish];
        DescriptionFr = model.Description?[LangEnum.French];
        DescriptionAr = model.Description?[LangEnum.Arabic];
        DescriptionEn = model.Description?[LangEnum.English];
        DescriptionEs = model.Description?[LangEnum.Spanish];
        Picture = model.Picture;
        Url = model.Url;
        Unread = model.Unread;
    }

    // UPDATE & REFRESH
    public void Update(LinkModel model)
    {
        // Picture and Url are overwritten too, and a null SubTitle or Description clears the
        // stored texts rather than keeping them.
        Category = model.Category.Code;
        CategoryFr = model.Category.Name[LangEnum.French];
        CategoryAr = model.Category.Name[LangEnum.Arabic];
        CategoryEn = model.Category.Name[LangEnum.English];
        CategoryEs = model.Category.Name[LangEnum.Spanish];
        TitleFr = model.Title[LangEnum.French];
        TitleAr = model.Title[LangEnum.Arabic];
        TitleEn = model.Title[LangEnum.English];
        TitleEs = model.Title[LangEnum.Spanish];
        SubTitleFr = model.SubTitle?[LangEnum.French];
        SubTitleAr = model.SubTitle?[LangEnum.Arabic];
        SubTitleEn = model.SubTitle?[LangEnum.English];
        SubTitleEs = model.SubTitle?[LangEnum.Spanish];
        DescriptionFr = model.Description?[LangEnum.French];
        DescriptionAr = model.Description?[LangEnum.Arabic];
        DescriptionEn = model.Description?[LangEnum.English];
        DescriptionEs = model.Description?[LangEnum.Spanish];
        Picture = model.Picture;
        Url = model.Url;
    }
}
