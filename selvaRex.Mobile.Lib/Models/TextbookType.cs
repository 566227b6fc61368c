namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Record with init-only members, so a value is fixed once built and compared field by field.
    /// </summary>
    public record TextbookType
    {
        #region Propriétés

        public int Code { get; init; }

        /// <summary>
        /// Name is a Language value copied as is from the DTO, not a plain string.
        /// </summary>
        public Language Name { get; init; }

        public string Color { get; init; }

        public string Icon { get; init; }

        #endregion

        #region Méthodes

        public TextbookType() { }

        /// <summary>
        /// Permet de créer un objet <see cref="TextbookType"/> à partir d'une instance d'un objet
        /// <see cref="TextbookTypeDto"/>
        /// </summary>
        /// <param name="m">Instance de l'objet <see cref="TextbookTypeDto"/></param>
        public TextbookType(TextbookTypeDto m)
        {
            Code = m.Code;

            Name = m.Name;

            Color = m.Color;

            Icon = m.Icon;
        }

        #endregion
    }
}
