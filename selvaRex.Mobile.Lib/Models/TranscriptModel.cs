/*
 * Combines a transcript DTO's fields, including its download URL, with the file bytes and local
 * PDF path.
 */
namespace selvaRex.Mobile.Lib.Models;
public record TranscriptModel : TranscriptBase
{
    public TranscriptModel()
    {
    }

    /// <summary>
    /// The content and PDF path come from the caller, not from the DTO.
    /// </summary>
    public TranscriptModel(TranscriptDto m, byte[] content, string pdfPath)
    {
        Id = m.Id;
        Year = m.Year;
        Code = m.Code;
        Name = m.Name;
        Date = m.Date;
        Content = content;
        PdfPath = pdfPath;
        DownloadUrl = m.DownloadUrl;
        Unread = m.Unread;
    }

    public Guid Id { get; init; }
    public byte[] Content { get; init; }
    public string PdfPath { get; init; }
}
