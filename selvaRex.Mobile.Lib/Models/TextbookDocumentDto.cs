/*
 * Defines the SQLite row shapes for textbook types and for the documents and schoolbag attachments
 * linked to a textbook, plus two plain key and count records. Each table record copies its fields
 * from a domain object in its constructor, and TextbookId links each attachment row to its
 * textbook. The two-argument document and schoolbag constructors create a new random Id. The
 * three-argument ones take the Id from the caller, so an existing row's key can be kept.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Textbook_Type")]
    public record TextbookTypeDto
    {
        [PrimaryKey]
        public required int Code { get; init; }

        public string? NameFr { get; set; }
        public string? NameAr { get; set; }
        public string? NameEn { get; set; }
        public string? NameSp { get; set; }

        [Ignore]
        public Language? Name
        {
            // As in the period record, the getter always returns a new Language and never null.
            // Setting null clears all four columns.
            get => new(NameFr!, NameAr!, NameEn!, NameSp!);
            set
            {
                if (value != null)
                {
                    NameFr = value.French;
                    NameAr = value.Arabic;
                    NameEn = value.English;
                    NameSp = value.Spanish;
                }
                else
                {
                    NameFr = null;
                    NameAr = null;
                    NameEn = null;
                    NameSp = null;
                }
            }
        }

        public required string Color { get; init; }
        public required string Icon { get; init; }

        /// <summary>
        /// This constructor is marked as setting required members, so it compiles without an
        /// initializer. On an instance built this way, Color and Icon stay null despite their
        /// non-nullable type, and Code is 0.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookTypeDto() { }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookTypeDto(TextbookType m)
        {
            Code = m.Code;
            Name = m.Name;
            Color = m.Color;
            Icon = m.Icon;
        }

    }

    [Table("Textbook_Document")]
    public record TextbookDocumentDto
    {
        [PrimaryKey]
        public required Guid Id { get; init; }
        public required Guid TextbookId { get; init; }
        public required Guid DownloadId { get; init; }
        public required DocumentAttachmentType Type { get; init; }
        public required string Name { get; init; }
        public required bool CanShareContent { get; init; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentDto() { }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentDto(Guid id, Guid textbookId, TextbookDocumentAttachment m)
        {
            Id = id;
            TextbookId = textbookId;
            DownloadId = m.DownloadId;
            Type = m.Type;
            Name = m.Name;
            CanShareContent = m.CanShareContent;

        }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentDto(Guid textbookId, TextbookDocumentAttachment m)
        {
            // Each call creates a new Guid, so converting the same attachment twice gives two rows
            // with different keys.
            Id = Guid.NewGuid();
            TextbookId = textbookId;
            DownloadId = m.DownloadId;
            Type = m.Type;
            Name = m.Name;
            CanShareContent = m.CanShareContent;

        }

    }

    [Table("Textbook_Document_Schoolbag")]
    public record TextbookDocumentSchoolbagDto
    {
        [PrimaryKey]
        public required Guid Id { get; init; }
        public required Guid TextbookId { get; init; }
        public required Guid SchoolbagUId { get; init; }
        public required string Name { get; init; }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentSchoolbagDto() { }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentSchoolbagDto(Guid id, Guid textbookId, SchoolbagAttachment m)
        {
            Id = id;
            TextbookId = textbookId;
            // SchoolbagUId holds the attachment's own Id, which is separate from this row's Id
            // key.
            SchoolbagUId = m.Id;
            Name = m.Name;

        }

        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public TextbookDocumentSchoolbagDto(Guid textbookId, SchoolbagAttachment m)
        {
            Id = Guid.NewGuid();
            TextbookId = textbookId;
            SchoolbagUId = m.Id;
            Name = m.Name;

        }

    }

    /// <summary>
    /// Adds an Id to the members inherited from TextbookKey. It has no Table or PrimaryKey
    /// attribute.
    /// </summary>
    public record TextbookDtoKey : TextbookKey
    {
        public required Guid Id { get; init; }
    }

    /// <summary>
    /// Unlike the table records, it has no required members, so it can be created empty with UId
    /// set to Guid.Empty and Count set to 0.
    /// </summary>
    public record TextbookDocumentsCount
    {
        public Guid UId { get; init; }
        public int Count { get; init; }
    }
}
