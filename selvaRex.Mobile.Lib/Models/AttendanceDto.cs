/*
 * Maps the Absence and Retard models into flat rows of the Absence and Retard tables, tagged with
 * the owning subscription and student ids. Each record has three constructors: a parameterless one
 * for reading rows, one that keeps a caller's id, and one that draws a new Guid.
 */
namespace selvaRex.Mobile.Lib.Models;

[Table("Absence")]
public record AbsenceDto
{
    public AbsenceDto() { }

    /// <summary>
    /// Draws a new Guid on every call, so mapping the same absence twice gives two rows. Pass an
    /// existing id to the next constructor to address a stored row.
    /// </summary>
    public AbsenceDto(Guid subscriptionId, Guid studentId, Absence m) : this(Guid.NewGuid(), subscriptionId, studentId, m) { }

    public AbsenceDto(Guid id, Guid subscriptionId, Guid studentId, Absence m)
    {
        Id = id;
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        // Code is copied as it is. Only Id is the key, so two rows may hold the same Code.
        Code = m.Code;
        Year = m.Year;
        StartDate = m.StartDate;
        EndDate = m.EndDate;
        Course = m.Course;
        Teacher = m.Teacher;
        Justified = m.Justified;
        Comment = m.Comment;
        Unread = m.Unread;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    /// <summary>
    /// Only SubscriptionId carries Indexed, so StudentId gets no index.
    /// </summary>
    [Indexed]
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }
    public long Code { get; init; }
    public string Year { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public string Course { get; init; }
    public string Teacher { get; init; }
    public bool Justified { get; init; }
    public string Comment { get; init; }
    public bool Unread { get; init; }
}

[Table("Retard")]
public record RetardDto
{
    public RetardDto() { }

    /// <summary>
    /// As with AbsenceDto, each call here draws a new key.
    /// </summary>
    public RetardDto(Guid subscriptionId, Guid studentId, Retard m) : this(Guid.NewGuid(), subscriptionId, studentId, m) { }

    public RetardDto(Guid id, Guid subscriptionId, Guid studentId, Retard m)
    {
        Id = id;
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Code = m.Code;
        Year = m.Year;
        StartDate = m.StartDate;
        EndDate = m.EndDate;
        Course = m.Course;
        Teacher = m.Teacher;
        // Minutes takes the place of the Justified and Comment fields that AbsenceDto carries.
        Minutes = m.Minutes;
        Unread = m.Unread;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    [Indexed]
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }
    public long Code { get; init; }
    public string Year { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public string Course { get; init; }
    public string Teacher { get; init; }
    public int Minutes { get; init; }
    public bool Unread { get; init; }
}
