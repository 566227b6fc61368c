/*
 * Stores a schoolbag type as a Schoolbag_Type SQLite row keyed by Code, with its name split into
 * four language columns plus Color and Icon; the Name property converts between those columns and
 * a Language object.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Schoolbag_Type")]
public record SchoolbagTypeDto
{
    [PrimaryKey]
    public int Code { get; init; }
    public string NameFr { get; set; }
    public string NameAr { get; set; }
    public string NameEn { get; set; }
    public string NameSp { get; set; }

    /// <summary>
    /// Not persisted; each read builds a new Language from the four columns, and assigning null
    /// clears all four.
    /// </summary>
    [Ignore]
    public Language Name
    {
        get => new Language(NameFr, NameAr, NameEn, NameSp);
        set
        {
            if (value is not null)
            {
                NameFr = value.French;
                NameAr = value.Arabic;
                NameEn = value.English;
                NameSp = value.Spanish;
            }
            else
            {
                NameFr = null;
                NameAr = null;
                NameEn = null;
                NameSp = null;
            }
        }
    }
    public string Color { get; init; }

    public string Icon { get; init; }

    public SchoolbagTypeDto()
    {

    }

    public SchoolbagTypeDto(SchoolbagType m)
    {
        this.Code = m.Code;
        this.Name = m.Name;
        this.Color = m.Color;
        this.Icon = m.Icon;
    }
}
