namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents a circular model.
/// </summary>
public record CircularModel
{
    /// <summary>
    /// Gets the ID of the circular.
    /// </summary>
    public Guid Id { get; init; }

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
    public string? Content { get; init; }

    /// <summary>
    /// Gets or sets the relative URL for downloading the circular.
    /// </summary>
    public string? DownloadUrl { get; set; }

    /// <summary>
    /// Needed for object initializers, since declaring the DTO constructor removes the implicit
    /// parameterless one.
    /// </summary>
    public CircularModel()
    {

    }

    /// <summary>
    /// Copies every DTO field except DownloadUrl, which stays null until assigned. The document
    /// content is supplied separately by the caller.
    /// </summary>
    public CircularModel(CircularDto dto, string content)
    {
        this.Id = dto.Id;
        this.Code = dto.Code;
        this.Date = dto.Date;
        this.Title = dto.Title;
        this.Description = dto.Description;
        this.Type = dto.Type;
        this.Content = content;
    }
}
