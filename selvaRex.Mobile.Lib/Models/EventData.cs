/*
 * Record carrying one calendar event's identifiers, start and end times, all-day flag, title and
 * description, all settable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace selvaRex.Mobile.Lib.Models
{
    public record EventData
    {
        #region Propriétés

        /// <summary>
        /// AutoGenerateField false asks annotation-driven UIs not to generate an input field for
        /// this identifier.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Id { get; set; }

        [Display(AutoGenerateField = false)]
        public Guid? UId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsAllDay { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
