namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents a badge model.
/// </summary>
public record BadgeModel
{
    /// <summary>
    /// Gets or sets the name of the badge.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Gets or sets the count of the badge.
    /// </summary>
    public int? Count { get; init; }

    /// <summary>
    /// Gets or sets the color of the badge.
    /// </summary>
    public string Color { get; init; }

    /// <summary>
    /// Gets the style of the badge.
    /// </summary>
    public string Style => Color != null ? $"background-color:{Color};" : string.Empty;

    public BadgeModel()
    {
    }

    public BadgeModel(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Only the overloads taking a count set Count; the others leave it null, not zero.
    /// </summary>
    public BadgeModel(string name, int count)
    {
        Name = name;
        Count = count;
    }

    /// <summary>
    /// Color is written into Style as a background-color rule; with no color Style is empty.
    /// </summary>
    public BadgeModel(string name, string color)
    {
        Name = name;
        Color = color;
    }

    public BadgeModel(string name, string color, int count)
    {
        Name = name;
        Color = color;
        Count = count;
    }
}
