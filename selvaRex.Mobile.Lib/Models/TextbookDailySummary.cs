using selvaRex.Mobile.Lib.Resources;
using Humanizer;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Summary of one subject for a day: item, unread and not-done counts plus that day's entries.
/// </summary>
public class TextbookDailySummary
{
    /// <summary>
    /// Gets the subject associated with the textbook.
    /// </summary>
    public Subject Matiere { get; init; }

    /// <summary>
    /// Gets the teacher associated with the textbook.
    /// </summary>
    public string Teacher { get; init; }

    /// <summary>
    /// Gets the title of the textbook.
    /// </summary>
    public string Title => ClientSettings.GetValue(ClientSettings.ShowTeacherName, true) ? $"{Matiere.Name} ({Teacher})" : Matiere?.Name ?? string.Empty;

    /// <summary>
    /// Gets the total number of items.
    /// </summary>
    public int Count { get; init; }

    /// <summary>
    /// Gets the number of unread items.
    /// </summary>
    public int Unread { get; init; }

    /// <summary>
    /// Gets the count of items that are not completed.
    /// </summary>
    public int NotDone { get; init; }

    /// <summary>
    /// Gets the details of the textbooks.
    /// </summary>
    public IEnumerable<TextbookDaily> Details { get; init; }

    /// <summary>
    /// Gets the item count.
    /// </summary>
    public string ItemCount => AppResources.Item.ToQuantity(Count);

    public TextbookDailySummary()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TextbookDailySummary"/> class.
    /// </summary>
    /// <param name="m">The <see cref="TextbookDailySummaryDto"/> instance.</param>
    /// <param name="s">The <see cref="Subject"/> instance.</param>
    /// <param name="details">The details of the textbooks.</param>
    public TextbookDailySummary(TextbookDailySummaryDto m, Subject s, IEnumerable<TextbookDaily> details)
    {
        // Title reads Matiere.Name without a null check when teacher names are shown, so s must
        // not be null then.
        Matiere = s;
        Teacher = m.Teacher;
        // ItemCount turns this into a quantity phrase with Humanizer, e.g. 3 with the word "item"
        // gives "3 items".
        Count = m.Count;
        Unread = m.Unread;
        NotDone = m.NotDone;
        Details = details;
    }
}
