/*
 * Describes the outcome of processing a message; the static members build the four standard
 * combinations, and only Changes carries an unread count.
 */
namespace selvaRex.Mobile.Lib.Models;

public record MessageProcessResult(bool Ok, UnreadChanges UnreadChanges, int? Unreads)
{
    public object? Tag { get; private set; }
    public void SetTag(object tag) => Tag = tag;

    /// <summary>
    /// Each read of these properties builds a new instance.
    /// </summary>
    public static MessageProcessResult Error => new(false, UnreadChanges.None, null);
    public static MessageProcessResult NoChanges => new(true, UnreadChanges.None, null);
    public static MessageProcessResult Changes(int unreads) => new(true, UnreadChanges.Changes, unreads);
    public static MessageProcessResult Zero => new(true, UnreadChanges.Zero, null);
}
