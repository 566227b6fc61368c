/*
 * Maps a Periode into a row of the SQLite table Periode. The multilingual name is kept as four
 * nullable text columns, and the Name property, which is not stored, packs and unpacks them.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Periode")]
    public record PeriodeDto
    {
        [PrimaryKey]
        public required int Code { get; init; }

        public string? NameFr { get; set; }
        public string? NameAr { get; set; }
        public string? NameEn { get; set; }
        public string? NameSp { get; set; }

        [Ignore]
        public Language? Name
        {
            // The getter never returns null. It builds a new Language on each call from the four
            // columns, even when all of them are null.
            get => new(NameFr!, NameAr!, NameEn!, NameSp!);
            set
            {
                if (value != null)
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

        /// <summary>
        /// The parameterless constructor is marked as setting required members, so it compiles with
        /// Code unset. An instance built this way has Code 0 and all four names null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public PeriodeDto() { }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public PeriodeDto(Periode m)
        {
            Code = m.Code;
            Name = m.Name;

        }

    }

}
