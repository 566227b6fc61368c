/*
 * Builds a listing entry from a transcript DTO, copying its metadata but no file content.
 */
using System.ComponentModel.DataAnnotations;

namespace selvaRex.Mobile.Lib.Models;

public record TranscriptInfo : TranscriptBase
{
    public TranscriptInfo()
    {
    }

    public TranscriptInfo(TranscriptDto m)
    {
        Id = m.Id;
        Year = m.Year;
        Code = m.Code;
        Name = m.Name;
        Date = m.Date;
        Unread = m.Unread;
    }

    public Guid Id { get; init; }
    [Display(Name = "Année scolaire")] public string Année => Year;

    /// <summary>
    /// Both a null date and DateTime.MinValue show as "-"; any other date is formatted
    /// day/month/year.
    /// </summary>
    public string DateFormetted => Date is not null && Date != DateTime.MinValue
        ? Date.Value.ToString("dd/MM/yyyy")
        : "-";
}
