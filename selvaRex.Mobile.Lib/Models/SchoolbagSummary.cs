/*
 * Carries one subject's teacher with its total, unread and not-done entry counts, and turns them
 * into display text and badges.
 */
using selvaRex.Mobile.Lib.Resources;
using Humanizer;

namespace selvaRex.Mobile.Lib.Models;

public record class SchoolbagSummary
{
    public Subject Matiere { get; init; }
    public string Teacher { get; init; }
    public int Count { get; init; }
    /// <summary>
    /// Humanizer prefixes the number and pluralizes the resource word by Count, so 1 gives the
    /// singular form and 3 gives the plural.
    /// </summary>
    public string ItemCount => AppResources.Item.ToQuantity(this.Count, ShowQuantityAs.Numeric);
    public int UnreadCount { get; init; }
    public int NotDoneCount { get; init; }

    public SchoolbagSummary() { }
    public SchoolbagSummary(SchoolbagSummaryDto m, Subject matiere)
    {
        Matiere = matiere;
        Teacher = m.Teacher;
        Count = m.Count;
        UnreadCount = m.Unread;
        NotDoneCount = m.NotDone;
    }

    /// <summary>
    /// The uncolored total badge always comes first, and the other badges appear only for positive
    /// counts. For example, counts 5, 0 and 2 give two badges.
    /// </summary>
    public IEnumerable<BadgeModel> Bagdes()
    {
        var x = new List<BadgeModel>();
        x.Add(new BadgeModel($"{Count} éléments", Count));
        if (UnreadCount > 0)
            x.Add(new BadgeModel($"{UnreadCount} non lus", "#ffdd99", UnreadCount));
        if (NotDoneCount > 0)
            x.Add(new BadgeModel($"{NotDoneCount} non fait", "#ffcccc", NotDoneCount));
        return x;
    }

    public string ItemsCount => $"{Count} éléments";
}
