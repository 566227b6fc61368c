namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents the synchronization version model.
/// </summary>
public record SyncVersionModel
{
    /// <summary>
    /// Gets or initializes the local version.
    /// </summary>
    public int LocalVersion { get; init; } = -1;
    /// <summary>
    /// Gets or initializes the server version.
    /// </summary>
    public int ServerVersion { get; init; }
    /// <summary>
    /// Gets or initializes the number of items.
    /// </summary>
    public int ItemsCount { get; init; }
    /// <summary>
    /// Gets or initializes the last update time.
    /// </summary>
    public DateTime? LastUpdate { get; init; }
}
