using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Class to represent a retard with its identifier.
    /// </summary>
    public record RetardModel : Retard
    {
        #region Constructor

        /// <summary>
        /// Constructor de la classe <see cref="RetardModel"/>.
        /// </summary>
        /// <inheritdoc cref="Retard()"/>
        public RetardModel()
            : base()
        {
        }

        /// <summary>
        /// Constructor de la classe <see cref="RetardModel"/>.
        /// </summary>
        /// <param name="dto">The Retard Dto object.</param>
        public RetardModel(RetardDto dto)
        {
            // Init-only members can be assigned here because this is a constructor, and the
            // implicit base() runs first. Only these members are copied from dto, and a null dto
            // throws on the first read.
            this.Id = dto.Id;
            this.Code = dto.Code;
            this.StartDate = dto.StartDate;
            this.EndDate = dto.EndDate;
            this.Course = dto.Course;
            this.Teacher = dto.Teacher;
            this.Minutes = dto.Minutes;
            this.Unread = dto.Unread;
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id { get; init; }

        #endregion Public properties
    }
}
