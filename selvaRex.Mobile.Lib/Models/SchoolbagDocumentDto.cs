/*
 * Holds schoolbag records for local storage and display. SchoolbagDocumentDto is a row of the
 * SQLite table Schoolbag_Document; its primary key Key is separate from the document's own Id, so
 * the same Id can sit in more than one row. The remaining records carry no table attribute: a key
 * pairing, a per-schoolbag document count and a per-subject summary.
 */
using SQLite;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Metadata;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Schoolbag_Document")]
    public record SchoolbagDocumentDto
    {
        [PrimaryKey]
        public Guid Key { get; init; }
        public Guid Id { get; init; }
        public Guid SchoolbagId { get; init; }
        /// <summary>
        /// Unlike the three Guid fields, these four can change after construction.
        /// </summary>
        public bool IsLink { get; set; }
        public string Link { get; set; }
        public string ContentType { get; set; }
        public string Name { get; set; }
        public SchoolbagDocumentDto() { }
        public SchoolbagDocumentDto(Guid key, Guid schoolbagId, SchoolbagDocument m)
        {
            var (_key, _schoolbagId, _id, _isLink, _link, _contentType, _name) =
                (key, schoolbagId, m.Id, m.IsLink, m.Link, m.ContentType, m.Name);

            Key = _key;
            SchoolbagId = _schoolbagId;
            Id = _id;
            IsLink = _isLink;
            Link = _link;
            ContentType = _contentType;
            Name = _name;
        }
        public SchoolbagDocumentDto (Guid schoolbagId, SchoolbagDocument m)
        {
            // Each call draws a new Key, so storing the same document twice yields two rows.
            var (_key, _schoolbagId, _id, _isLink, _link, _contentType, _name) =
                (Guid.NewGuid(), schoolbagId, m.Id, m.IsLink, m.Link, m.ContentType, m.Name);

            Key = _key;
            SchoolbagId = _schoolbagId;
            Id = _id;
            IsLink = _isLink;
            Link = _link;
            ContentType = _contentType;
            Name = _name;
        }

    }

    /// <summary>
    /// Adds a document Id to the members of SchoolbagKey.
    /// </summary>
    public record SchoolbagDtoKey : SchoolbagKey
    {
        public required Guid Id { get; init; }
    }

    public record SchoolbagDocumentsCount
    {
        public required Guid SchoolbagId { get; init; }
        public required int Count { get; init; }
    }

    public record SchoolbagSummaryDto
    {
        /// <summary>
        /// SetsRequiredMembers lets this be created empty: the counts and Matiere are zero and
        /// Teacher is null until set.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public SchoolbagSummaryDto() { }
        public required int Matiere { get; init; }
        public required string Teacher { get; init; }
        public required int Count { get; init; }
        public required int Unread { get; init; }
        public required int NotDone { get; init; }
    }
}
