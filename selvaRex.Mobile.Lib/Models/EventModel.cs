using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Nexsoft.Mobile.Framework.Services;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Unlike EventInfo, its own members are all init-only, Id stays a Guid and Detail holds the
    /// detail text rather than a flag.
    /// </summary>
    public record EventModel : EventBase
    {
        #region Propriétés

        /// <summary>
        /// Keeps the identifier out of data binding.
        /// </summary>
        [Bindable(false)]
        public Guid Id { get; init; }

        public EventType Type { get; init; }

        public string Subject { get; init; }

        [DataType(DataType.MultilineText)]
        public string Description { get; init; }

        public string Detail { get; init; }
        #endregion

        #region Méthodes

        public EventModel() : base() { }

        /// <summary>
        /// Permet de créer un objet <see cref="EventModel"/> à partir de deux instances des objets <see cref="EventDto"/> et <see cref="EventTypeDto"/>.
        /// </summary>
        /// <param name="m">Instance de l'objet <see cref="EventDto"/> qui sera en mesure de gérer les données communes au types d'évènements</param>
        /// <param name="t">Instance de l'objet <see cref="EventTypeDto"/> qui sera en mesure de connaître les propriété du type d'évènement</param>
        public EventModel(EventDto m, EventTypeDto t, IEnumerable<EventLangDto> l)
        {
            Id = m.Id;

            UId = m.UId;

            // Subject, Description and Detail are read from the language entries l, not from the
            // event DTO m.
            Subject = l.Subject();

            // Type stays null when no type DTO is passed.
            Type = t is null ? null : new(t);

            StartTime = m.StartTime;

            EndTime = m.EndTime;

            Description = l.Description();

            IsAllDay = m.IsAllDay;

            IsReadonly = m.IsReadonly;

            RecurrenceRule = m.RecurrenceRule;

            RecurrenceID = m.RecurrenceID;

            RecurrenceException = m.RecurrenceException;

            Detail = l.Detail();

            Unread = m.Unread;
        }

        /// <summary>
        /// Called by record ToString. The comma is added only if the base printed something, and
        /// returning true lets derived records add their separator.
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

            builder.Append($", {nameof(Detail)} = ");
            builder.Append($"{Detail}");

            return true;
        }

        #endregion
    }
}
