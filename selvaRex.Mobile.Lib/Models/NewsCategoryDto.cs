/*
 * Stores a news category as one News_Category row keyed by its numeric Code. The constructor
 * splits the category's per-language names into one column for each of four languages.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;
[Table("News_Category")]
public record NewsCategoryDto
{
    [PrimaryKey]
    public int Code { get; init; }
    public string? Fr { get; init; }
    public string? Ar { get; init; }
    public string? En { get; init; }
    public string? Sp { get; init; }
    /// <summary>
    /// This is the only property with a public setter, so the color can be changed after
    /// construction.
    /// </summary>
    public string? Color { get; set; }
    public NewsCategoryDto() { }

    public NewsCategoryDto(NewsCategory m) 
    {
        Code = m.Code;
        // Each column reads one language from the name indexer.
        Fr = m.Name[LangEnum.French];
        Ar = m.Name[LangEnum.Arabic];
        En = m.Name[LangEnum.English];
        Sp = m.Name[LangEnum.Spanish];
        Color = m.Color;
    }
}
