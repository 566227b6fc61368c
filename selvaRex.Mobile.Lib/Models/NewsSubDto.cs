/*
 * Stores a per-subscription state for a news item in the News_Sub table: whether it is unread and
 * a like flag. The constructor creates a new random key for each row.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("News_Sub")]
public record NewsSubDto
{
    [PrimaryKey]
    public Guid Id { get; init; }

    public Guid UId { get; init; }
    /// <summary>
    /// Nullable, so a row can exist without a subscription.
    /// </summary>
    public Guid? SubscriptionId { get; init; } = null;
    public bool? Likeit { get; init; } = null;
    public bool Unread { get; init; }
    public NewsSubDto() { }
    public NewsSubDto(Guid? sub, Guid uid, bool unread)
    {
        Id = Guid.NewGuid();
        UId = uid;
        SubscriptionId = sub;
        // A new row starts with no like or dislike recorded.
        Likeit = null;
        Unread = unread;
    }
}
