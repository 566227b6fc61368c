/*
 * Small shapes for query results and views: a row id with its unread flag, an optional Guid,
 * unread counts per subscription, and schedule entries that pair a subject name with start and end
 * times.
 */
namespace selvaRex.Mobile.Lib.Models;

public class UnreadId
{
    public Guid Id { get; set; }
    public bool Unread { get; set; }
}

public class GuidResult
{
    public Guid? Id { get; set; }
}

public class SubscriptionUnreads
{
    public Guid Sub { get; set; }
    public int Count { get; set; }
}

public record DayModel(int Day, string Name);

public record StudentRefPayment(string Student, string? RefPayment);

public enum ExtraDataKeys
{
    RefAbonnemet = 1
}

public record Tick(DateTime Date);

public record ScheduleSubject(ScheduleMatiere Subject, DateTime HeureDebut, DateTime HeureFin, bool IsAllDayEvent);

public record ScheduleMatiere(string LibelleMatiere);
