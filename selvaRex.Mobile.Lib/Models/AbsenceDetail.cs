using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class to represent the detail of an absence.
    /// </summary>
    public record AbsenceDetail
    {
        #region Public properties

        /// <summary>
        /// Gets the date.
        /// </summary>
        public DateTime Date { get; init; }

        /// <summary>
        /// Gets the course.
        /// </summary>
        public string Course { get; init; }

        /// <summary>
        /// Gets the teacher.
        /// </summary>
        public string Teacher { get; init; }

        /// <summary>
        /// Gets a boolean value if the absence is justified.
        /// </summary>
        public bool Justified { get; init; }

        /// <summary>
        /// Gets the comment.
        /// </summary>
        public string Comment { get; init; }

        #endregion Public properties
    }
}
