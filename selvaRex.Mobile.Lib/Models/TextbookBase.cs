using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents a textbook base with common properties and methods.
/// </summary>
public record TextbookBase
{
    /// <summary>
    /// Gets or sets the unique identifier of the student.
    /// </summary>
    public Guid StudentId { get; init; }

    /// <summary>
    /// Gets or sets the unique identifier of the textbook.
    /// </summary>
    public Guid UId { get; init; }

    /// <summary>
    /// Gets or sets the subject of the textbook.
    /// </summary>
    [Indexed]
    public string Subject { get; init; }

    /// <summary>
    /// Gets or sets the start time of the textbook.
    /// </summary>
    [Indexed]
    public DateTime StartTime { get; init; }

    /// <summary>
    /// Gets or sets the end time of the textbook.
    /// </summary>
    public DateTime? EndTime { get; init; }

    /// <summary>
    /// Gets or sets the teacher of the textbook.
    /// </summary>
    public string Teacher { get; init; }

    /// <summary>
    /// Gets or sets the download URL of the textbook.
    /// </summary>
    public string DownloadUrl { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the textbook is unread.
    /// </summary>
    public bool Unread { get; set; }
}

/// <summary>
/// Represents a textbook.
/// </summary>
public record Textbook : TextbookBase
{
    /// <summary>
    /// Gets or sets the subject details of the textbook.
    /// </summary>
    public Subject Matiere { get; init; }

    /// <summary>
    /// Gets or sets the type of the textbook.
    /// </summary>
    public TextbookType Type { get; init; }

    /// <summary>
    /// Gets or sets the content of the textbook.
    /// </summary>
    public byte[] Content { get; init; }

    /// <summary>
    /// Gets or sets the textbook attachments of the textbook.
    /// </summary>
    public IEnumerable<TextbookDocumentAttachment> Attachments { get; set; }


    /// <summary>
    /// Gets or sets the schoolbag attachments of the textbook.
    /// </summary>
    public IEnumerable<SchoolbagAttachment> SchoolbagAttachments { get; set; }

    /// <summary>
    /// Gets a textbook object from the provided byte array.
    /// </summary>
    /// <param name="data">The byte array containing the serialized textbook data.</param>
    /// <returns>A textbook object deserialized from the byte array.</returns>
    public static Textbook Get(byte[] data) => JsonConvert.DeserializeObject<Textbook>(Encoding.UTF8.GetString(data));
}
