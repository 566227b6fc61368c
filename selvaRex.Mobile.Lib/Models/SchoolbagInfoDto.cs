/*
 * Holds a flat summary of a schoolbag item, with lookups as integer codes plus a DocumentsCount;
 * unlike the other records here it carries no Table or PrimaryKey attribute, and only Periode is
 * settable after construction.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagInfoDto
{
    public Guid Id { get; init; }

    public Guid UId { get; init; }

    public string Title { get; init; }

    public string Description { get; init; }

    public DateTime Date { get; init; }

    public int Periode { get; set; }

    public int Type { get; init; }

    public int? Category { get; init; }

    public int DocumentsCount { get; init; }

    public bool Unread { get; init; }

    public bool? NotDone { get; init; }

    public bool Answer { get; init; }

    public DateTime? AnswerStartTime { get; init; }

    public DateTime? AnswerEndTime { get; init; }

    public DateTime? ReturnedOn { get; init; }
}
