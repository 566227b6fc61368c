/*
 * Maps a schoolbag category's code and name into a row of the Schoolbag_Category SQLite table
 * keyed by Code, copied from a SchoolbagCategory.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Schoolbag_Category")]
public record SchoolbagCategoryDto
{
    [PrimaryKey]
    public int Code { get; init; }
    public string Name { get; set; }

    public SchoolbagCategoryDto()
    {

    }
    public SchoolbagCategoryDto(SchoolbagCategory m)
    {
        this.Code = m.Code;
        this.Name = m.Name;
    }
}
