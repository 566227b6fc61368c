using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Only Unread raises PropertyChanged. All other properties are init-only and cannot change after
/// construction.
/// </summary>
public class CircularInfo : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }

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
    public int Type { get; init; }

    private bool unread;
    public bool Unread
    {
        get => unread;
        set
        {
            // Returning early on an equal value keeps bound views from refreshing when nothing
            // changed.
            if (unread == value) return;
            unread = value;
            NotifyPropertyChanged();
        }
    }
}
