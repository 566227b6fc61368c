using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace selvaRex.Mobile.Lib.Models;

public record TranscriptBase : INotifyPropertyChanged
{
    private bool unread;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string Year { get; set; }
    public int Code { get; init; }
    public string? Name { get; set; }
    public DateTime? Date { get; init; }
    public bool Unread
    {
        get => unread;
        set
        {
            // Notifies only when the value actually changes, so reassigning the same value from a
            // constructor or binding raises no PropertyChanged.
            if (unread != value)
            {
                unread = value;
                NotifyPropertyChanged();
            }
        }
    }

    public string? DownloadUrl { get; set; }
}
