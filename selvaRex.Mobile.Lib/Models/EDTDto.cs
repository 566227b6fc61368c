/*
 * Stores one timetable entry as a row of the SQLite table "EDT": the full constructor copies an
 * EDTEvent's fields and adds the owning subscription, student and year.
 */
using SQLite;
using System;


namespace selvaRex.Mobile.Lib.Models;

[Table("EDT")]
public record EDTDto : EDTEvent
{
    [PrimaryKey]
    public Guid Id { get; init; }
    public Guid SubscriptionId { get; init; }
    public Guid StudentId { get; init; }
    public string Year { get; init; }
    public bool Unread { get; init; }
    public EDTDto() { }
    public EDTDto(Guid subscriptionId, Guid studentId, string year, EDTEvent m)
    {
        // A new Guid on every call, so converting the same event twice gives two rows with
        // different keys.
        Id = Guid.NewGuid();
        SubscriptionId = subscriptionId;
        StudentId = studentId;
        Year = year;
        EventId = m.EventId;
        Day = m.Day;
        Start = m.Start;
        End = m.End;
        ClassRoom = m.ClassRoom;
        Matiere = m.Matiere;
        Course = m.Course;
        Teacher = m.Teacher;
        Color = m.Color;
        Unread = m.Unread;
    }
}
