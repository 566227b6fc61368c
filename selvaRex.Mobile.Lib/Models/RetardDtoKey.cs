using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class to represent an <see cref="RetardDto"/> with its key.
    /// </summary>
    public record RetardDtoKey : RetardKey
    {
        #region Public properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id { get; init; }

        #endregion Public properties
    }
}
