using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Record, so two keys are equal only when StudentId, Code and Year all match.
    /// </summary>
    public record AbsenceKey
    {
        #region Public properties

        /// <summary>
        /// Gets the student identifier.
        /// </summary>
        public Guid StudentId { get; init; }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public long Code { get; init; }

        /// <summary>
        /// Gets the year.
        /// </summary>
        public string Year { get; init; }

        #endregion Public properties
    }
}
