/*
 * Holds a named attachment with its content type and raw bytes. It is built either from an inbox
 * or outbox attachment DTO plus separately supplied bytes, or empty with a fresh Guid.
 */
using static selvaRex.Mobile.Lib.Helpers.Styles;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;

public record MessageAttachment
{
    public Guid Id { get; set; }

    public string Name { get; init; }

    public string ContentType { get; init; }

    public byte[] Content { get; init; }

    /// <summary>
    /// Skipped by JSON serialization. A new icon is built on every read, so it follows the current
    /// ContentType and the brush color at that moment.
    /// </summary>
    [JsonIgnore]
    public FontImageSource Image => new ()
    {
        FontFamily = "Icons",
        Glyph = Extensions.GetDocumentIconFromContentType(ContentType),
        Color = SelectedColorBrush.Color
    };

    public MessageAttachment()
    {
        Id = Guid.NewGuid();
    }

    public MessageAttachment(MessageInboxAttachmentDto m, byte[] content)
        => (Id, ContentType, Name, Content) = (m.Id, m.ContentType, m.Name, content);

    public MessageAttachment(MessageOutboxAttachmentDto m, byte[] content)
      => (Id, ContentType, Name, Content) = (m.Id, m.ContentType, m.Name, content);
}
