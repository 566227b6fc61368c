using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class to represent an absence with its key.
    /// </summary>
    public record AbsenceDtoKey : AbsenceKey
    {
        #region Public properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id { get; init; }

        #endregion Public properties
    }
}
