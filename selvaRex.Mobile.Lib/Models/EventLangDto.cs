/*
 * Stores one event's subject and description in one language as an Event_Lang row with its own
 * Guid key; the constructor fills it from an EventInfo under the current language, and Update
 * later refreshes only the text.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Event_Lang")]
    public record EventLangDto
    {
        [PrimaryKey]
        required public Guid Id { get; init; }
        required public Guid EventId { get; init; }
        required public LangEnum Lang { get; init; }
        [Indexed]
        public string? Subject { get; set; }
        public string? Description { get; set; }
        public string? Detail { get; set; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public EventLangDto() { }
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public EventLangDto(EventInfo m)
        {
            var id = Guid.NewGuid();
            // Guid.Parse throws a FormatException when UId is not Guid text.
            var eventId = Guid.Parse(m.UId);
            var lang = Language.Current;
            var subject = m.Subject;
            var description = m.Description;
            (Id, EventId, Lang, Subject, Description) = (id, eventId, lang, subject, description);
        }

        /// <summary>
        /// Key and language are init-only, so only Subject and Description change here, and Detail
        /// stays untouched.
        /// </summary>
        public void Update(EventInfo m)
        {
            var subject = m.Subject;
            var description = m.Description;
            (Subject, Description) = (subject, description);
        }
    }
}
