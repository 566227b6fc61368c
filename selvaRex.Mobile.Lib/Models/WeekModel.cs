/*
 * Positional record describing one week by its start date, end date and number, with a display
 * label built from them.
 */
using System;

namespace selvaRex.Mobile.Lib.Models
{
    public record WeekModel(DateTime Start, DateTime End, int WeekNumber)
    {
        #region Propriétés

        public DateTime Start { get; init; } = Start;

        public DateTime End { get; init; } = End;

        public int WeekNumber { get; init; } = WeekNumber;

        /// <summary>
        /// WeekNumber 5 prints as "05"; in the date format, "/" is the current culture's date
        /// separator, so it is not always a slash.
        /// </summary>
        public string Label => $"Semaine {WeekNumber:00}  [{Start:dd/MM/yyyy} - {End:dd/MM/yyyy}]";

        #endregion
    }
}
