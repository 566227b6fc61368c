using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Unlike AbsenceKey, equality covers only StudentId and Code, with no Year.
    /// </summary>
    public record RetardKey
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

        #endregion Public properties
    }
}
