/*
 * Models for a weekly timetable: Appointment places an EDTEvent at concrete start and end times
 * within the current week, DayEDT groups display-ready DayAppointment items under a DayModel, and
 * DayAppointment pairs text with a background brush and a text color.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace selvaRex.Mobile.Lib.Models;

public record Appointment
{
    public int Id { get; set; }
    public int Day { get; set; }
    /// <summary>
    /// Read-only alias that always returns Matiere.
    /// </summary>
    public string Subject => Matiere;
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string ClassRoom { get; init; }
    public string Matiere { get; init; }
    public string Course { get; init; }
    public string Teacher { get; init; }
    public string Color { get; set; }

    public Appointment()
    {
    }

    public Appointment(EDTEvent m)
    {
        Id = m.EventId;
        var startWeek = DateTime.Now.Date.StartOfWeek();
        Day = m.Day;
        // Day is a 1-based offset from the week start, so Day 1 maps to startWeek itself and Day 3
        // to two days after it.
        var day = startWeek.AddDays(m.Day - 1);
        // Only hour and minute are kept, so a start of 08:30:45 becomes 08:30:00 on that day.
        StartTime = day.Add(new TimeSpan(m.Start.Hour, m.Start.Minute, 0));
        day = startWeek.AddDays(m.Day - 1);
        EndTime = day.Add(new TimeSpan(m.End.Hour, m.End.Minute, 0));
        ClassRoom = m.ClassRoom;
        Matiere = m.Matiere;
        Course = m.Course;
        Teacher = m.Teacher;
        Color = m.Color;
    }
}

public record DayEDT
{
    public DayModel Day { get; init; }
    public IEnumerable<DayAppointment> Appointments { get; set; }

    public DayEDT(DayModel day, IEnumerable<DayAppointment> appointments)
    {
        Day = day;
        Appointments = appointments;
    }
}

public record DayAppointment(string Content, Brush Background, Color TextColor);
