namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents an absence model.
/// </summary>
public record AbsenceModel : Absence
{
    /// <summary>
    /// Gets the ID of the absence.
    /// </summary>
    public Guid Id { get; init; }

    public AbsenceModel()
    {

    }

    /// <summary>
    /// Copies every DTO field, including the inherited Absence fields and the unread flag.
    /// </summary>
    public AbsenceModel(AbsenceDto dto)
    {
        this.Id = dto.Id;
        this.Code = dto.Code;
        this.StartDate = dto.StartDate;
        this.EndDate = dto.EndDate;
        this.Course = dto.Course;
        this.Teacher = dto.Teacher;
        this.Justified = dto.Justified;
        this.Comment = dto.Comment;
        this.Unread = dto.Unread;
    }
}
