using Newtonsoft.Json;
using System.Text;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Content is a byte array, so Newtonsoft.Json expects it as a base64 string in the JSON.
/// </summary>
public record Circular
{
    /// <summary>
    /// Gets the code of the circular.
    /// </summary>
    public int Code { get; init; }

    /// <summary>
    /// Gets the authorization date of the circular.
    /// </summary>
    public DateTime Date { get; init; }

    /// <summary>
    /// Gets the title of the circular.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// Gets the description of the circular.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets the type of the document.
    /// </summary>
    public DocumentType Type { get; init; }

    /// <summary>
    /// Gets the content of the circular (PDF).
    /// </summary>
    public byte[]? Content { get; init; }

    /// <summary>
    /// Gets or sets the relative URL for downloading the circular.
    /// </summary>
    public string? DownloadUrl { get; set; }

    /// <summary>
    /// Gets or sets a flag value indicating whether the circular is unread.
    /// </summary>
    public bool Unread { get; set; }

    /// <summary>
    /// Treats data as UTF-8 JSON. Malformed JSON throws, and a literal null yields null.
    /// </summary>
    public static Circular? Get(byte[] data, string downloadUrl)
    {
        var result = JsonConvert.DeserializeObject<Circular>(Encoding.UTF8.GetString(data));
        // The given downloadUrl overwrites any DownloadUrl read from the JSON.
        if (result is not null)
            result.DownloadUrl = downloadUrl;
        return result;
    }
}
