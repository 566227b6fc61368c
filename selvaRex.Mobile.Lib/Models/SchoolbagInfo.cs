/*
 * Holds the list-level data for one schoolbag entry, built from a transfer object plus an
 * already-resolved period, type and category. Only Unread raises PropertyChanged, so a bound view
 * can show the read state changing. The other values, apart from Periode, are init-only and fixed
 * after construction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace selvaRex.Mobile.Lib.Models;

public record class SchoolbagInfo : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the call inside Unread reports
    /// "Unread" without a literal.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

    public Guid Id { get; init; }
    public Guid UId { get; init; }
    public string Title { get; init; }
    public string Description { get; init; }
    public DateTime Date { get; init; }
    /// <summary>
    /// Periode is the only settable property besides Unread, and changing it raises no
    /// notification.
    /// </summary>
    public Periode Periode { get; set; }
    public SchoolbagType Type { get; init; }
    public SchoolbagCategory Category { get; init; }
    public int DocumentsCount { get; init; }
    private bool unread;
    public bool Unread
    {
        get => unread;
        set
        {
            // Assigning the current value again raises no event. In the constructor, any event
            // raised has no subscribers yet.
            if (unread != value)
            {
                unread = value;
                NotifyPropertyChanged();
            }
        }
    }
    public bool? NotDone { get; init; }
    public bool Answer { get; init; }
    public DateTime? AnswerStartTime { get; init; }
    public DateTime? AnswerEndTime { get; init; }
    public DateTime? ReturnedOn { get; init; }

    public SchoolbagInfo() { }
    public SchoolbagInfo(SchoolbagInfoDto m,
        Periode p,
        SchoolbagType t,
        SchoolbagCategory c)
    {
        Id = m.Id;
        UId = m.UId;
        Title = m.Title;
        Description = m.Description;
        Date = m.Date;
        Periode = p;
        Type = t;
        Category = c;
        DocumentsCount = m.DocumentsCount;
        Unread = m.Unread;
        NotDone = m.NotDone;
        Answer = m.Answer;
        AnswerStartTime = m.AnswerStartTime;
        AnswerEndTime = m.AnswerEndTime;
        ReturnedOn = m.ReturnedOn;
    }
}
