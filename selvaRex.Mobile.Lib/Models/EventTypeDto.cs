/*
 * Maps an event type to the Event_Type table, storing its four-language name as separate columns
 * and exposing them together through the unmapped Name property; the constructor copies the code,
 * name and color from an EventType.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Event_Type")]
    public record EventTypeDto
    {
        [PrimaryKey]
        required public int Code { get; init; }
        public string? NameFr { get; set; }
        public string? NameAr { get; set; }
        public string? NameEn { get; set; }
        public string? NameSp { get; set; }
        [Ignore]
        public Language Name
        {
            // Each read builds a new Language from the columns, so changing the returned object
            // does not update this row.
            get => new(NameFr, NameAr, NameEn, NameSp);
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
                    // A null name clears all four columns.
                    NameFr = null;
                    NameAr = null;
                    NameEn = null;
                    NameSp = null;
                }
            }
        }
        required public string Color { get; init; }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public EventTypeDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public EventTypeDto(EventType m)
        {
            (Code, Name, Color) = (m.Code, m.Name, m.Color);
        }
    }
}
