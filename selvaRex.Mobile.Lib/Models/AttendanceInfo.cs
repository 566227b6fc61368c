/*
 * Holds one absence or late-arrival entry and, alongside it, per-period, per-week and per-day
 * counters that are not computed here but set from outside. The Semestre, Semaine and Journée
 * properties read those counters to build indented group header strings. Humanizer's Titleize and
 * ToQuantity format labels and counts, and an asterisk marks a group that has unread entries.
 */
using Humanizer;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    public record AttendanceInfo
    {
        public long Code { get; init; }
        public string? Year { get; set; }
        public int Periode { get; init; }
        public TypeAttendance Type { get; init; }
        /// <summary>
        /// Gives the enum member's name for the two known kinds and an empty string for any other
        /// value of Type.
        /// </summary>
        public string TypeName =>
            Type switch
            {
                TypeAttendance.Absence => nameof(TypeAttendance.Absence),
                TypeAttendance.Retard => nameof(TypeAttendance.Retard),
                _ => string.Empty,
            };
        public DateTime Date { get; init; }
        public string Course { get; init; }
        public string Teacher { get; init; }
        public string Info { get; init; }
        public bool Unread { get; init; }

        //Statistique Periode
        public int PeriodeAbsenceCount { get; set; } = 0;
        public int PeriodeAbsenceUnreadsCount { get; set; } = 0;
        public int PeriodeRetardCount { get; set; } = 0;
        public int PeriodeRetardUnreadsCount { get; set; } = 0;

        //Statistique Semaine
        public int WeekAbsenceCount { get; set; } = 0;
        public int WeekAbsenceUnreadsCount { get; set; } = 0;
        public int WeekRetardCount { get; set; } = 0;
        public int WeekRetardUnreadsCount { get; set; } = 0;
        public int WeekNumber { get; set; } = 0;

        //Statistique Journée
        public int DayAbsenceCount { get; set; } = 0;
        public int DayAbsenceUnreadsCount { get; set; } = 0;
        public int DayRetardCount { get; set; } = 0;
        public int DayRetardUnreadsCount { get; set; } = 0;
        public int DayNumber { get; set; } = 0;

        /// <summary>
        /// Titleized property name, period number, then the count text; for example, Periode 2 with
        /// 3 absences (1 unread) and no retards gives "Semestre 2  (3 absences*)".
        /// </summary>
        public string Semestre
            => $"{nameof(Semestre).Titleize()} {Periode}  {AbsRetCount(PeriodeAbsenceCount, PeriodeAbsenceUnreadsCount > 0, PeriodeRetardCount, PeriodeRetardUnreadsCount > 0)}";

        /// <summary>
        /// The leading spaces indent the week under its period; the date range comes from the
        /// StartOfWeek and EndOfWeek extension calls on Date.
        /// </summary>
        public string Semaine
            => $"    [{Date.StartOfWeek():dd/MM/yyyy} - {Date.EndOfWeek():dd/MM/yyyy}] {AbsRetCount(WeekAbsenceCount, WeekAbsenceUnreadsCount > 0, WeekRetardCount, WeekRetardUnreadsCount > 0)}";

        /// <summary>
        /// Counts sessions as absences plus retards, so 1 and 2 give "(3 séances)", with a trailing
        /// asterisk when the two unread counts have a non-zero sum.
        /// </summary>
        public string Journée
            => $"        {Date:dddd dd MMM yyyy} ({"séance".ToQuantity(DayAbsenceCount + DayRetardCount)}{((DayAbsenceUnreadsCount + DayRetardUnreadsCount) == 0 ? "" : "*")})";

        /// <summary>
        /// Empty when both counts are zero, only the non-zero kind when one is zero, otherwise both
        /// joined by a comma; each star follows only its own flag, e.g. abs 0, ret 1 with unreads
        /// gives "(1 retard*)".
        /// </summary>
        private string AbsRetCount(int abs, bool absUnreads, int ret, bool retUnreads)
            => abs == 0 && ret == 0 ? string.Empty
                : ret == 0 ? $"({"absence".ToQuantity(abs)}{(absUnreads ? "*" : string.Empty)})"
                    : abs == 0 ? $"({"retard".ToQuantity(ret)}{(retUnreads ? "*" : string.Empty)})"
                        : $"({"absence".ToQuantity(abs)}{(absUnreads ? "*" : string.Empty)}, {"retard".ToQuantity(ret)}{(retUnreads ? "*" : string.Empty)})";

    }
}
