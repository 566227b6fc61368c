/*
 * Maps a subject to the Matiere table keyed by its code, copying the code, name and color from a
 * Subject; the parameterless constructor lets the ORM create rows.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Matiere")]
    public record MatiereDto
    {
        [PrimaryKey]
        required public int Code { get; init; }
        required public string Name { get; init; }
        required public string Color { get; init; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public MatiereDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public MatiereDto(Subject m)
        {
            (Code, Name, Color) = (m.Code, m.Name, m.Color);
        }
    }
}
