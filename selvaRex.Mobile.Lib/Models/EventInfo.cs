using System;
using System.Collections.Generic;
using Nexsoft.Mobile.Framework.Services;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Record deriving from EventBase, so equality and ToString cover every field, including those
    /// set from the language entries.
    /// </summary>
    public record EventInfo : EventBase
    {
        #region Proprités

        public string Id { get; init; }

        public EventType Type { get; set; }

        public string Subject { get; set; }

        public string Description { get; set; }

        public bool HasDetail { get; init; }

        public bool Unread { get; init; }

        #endregion

        #region Méthodes

        public EventInfo() : base() { }

        /// <summary>
        /// Permet de créer un objet <see cref="EventInfo"/> à partir de deux instances des objets <see cref="EventDto"/> et <see cref="EventTypeDto"/>.
        /// </summary>
        /// <param name="m">Instance de l'objet <see cref="EventDto"/> qui sera en mesure de gérer les données communes au types d'évènements</param>
        /// <param name="t">Instance de l'objet <see cref="EventTypeDto"/> qui sera en mesure de connaître les propriété du type d'évènement</param>
        public EventInfo(EventDto m, EventTypeDto t, IEnumerable<EventLangDto> l)
        {
            Id = m.Id.ToString();
            UId = m.UId;
            // Subject, Description and HasDetail come from the language entries l, not from the
            // event DTO m.
            Subject = l.Subject();
            // Type stays null when no type DTO is given; the EventType is only built from a
            // non-null t.
            Type = t is null ? null : new(t);
            StartTime = m.StartTime;
            EndTime = m.EndTime;
            Description = l.Description();
            IsAllDay = m.IsAllDay;
            IsReadonly = m.IsReadonly;
            RecurrenceRule = m.RecurrenceRule;
            RecurrenceID = m.RecurrenceID;
            RecurrenceException = m.RecurrenceException;
            HasDetail = l.HasDetail();
            Unread = m.Unread;
        }

        /// <summary>
        /// Record ToString calls this. A comma is added only when the base printed members, so the
        /// output reads "A = 1, B = 2" without a leading separator.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");

            builder.Append($"{nameof(Id)} = ");
            builder.Append($"{Id}");

            builder.Append($", {nameof(Type)} = ");
            builder.Append($"{Type}");

            builder.Append($", {nameof(Subject)} = ");
            builder.Append($"{Subject}");

            builder.Append($", {nameof(Description)} = ");
            builder.Append($"{Description}");

            builder.Append($", {nameof(HasDetail)} = ");
            builder.Append($"{HasDetail}");

            builder.Append($", {nameof(Unread)} = ");
            builder.Append($"{Unread}");

            // Returning true tells derived records that members were written, so they prepend
            // their own separator.
            return true;
        }

        #endregion
    }
}
