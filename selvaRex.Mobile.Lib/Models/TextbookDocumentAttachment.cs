using System;

namespace selvaRex.Mobile.Lib.Models
{
    public record TextbookDocumentAttachment
    {
        #region Propriétés

        public Guid DownloadId { get; init; }

        public DocumentAttachmentType Type { get; init; }

        public bool CanShareContent { get; init; }

        public string Name { get; init; }

        /// <summary>
        /// Not filled by the DTO constructor, so it stays null until assigned through an
        /// initializer or a with expression. Record equality compares the array by reference.
        /// </summary>
        public byte[] Content { get; init; }

        #endregion

        #region Méthodes

        public TextbookDocumentAttachment() { }

        /// <summary>
        /// Permet de créer un objet <see cref="TextbookDocumentAttachment"/> à partir d'une instance d'un objet
        /// <see cref="TextbookDocumentDto"/>
        /// </summary>
        /// <param name="m">Instance de l'objet <see cref="TextbookDocumentDto"/></param>
        public TextbookDocumentAttachment(TextbookDocumentDto m)
        {
            DownloadId = m.DownloadId;

            Type = m.Type;

            Name = m.Name;

            CanShareContent = m.CanShareContent;
        }

        #endregion
    }
}
