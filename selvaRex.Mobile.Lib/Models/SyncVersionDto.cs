/*
 * Records in the SQLite table SyncVersion, for each key and subscription, a local version, a
 * server version, an item count and the local time of the last change. All properties are
 * init-only, so every change builds a new instance.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("SyncVersion")]
public record SyncVersionDto
{
    [PrimaryKey] public Guid Id { get; init; }
    public string Key { get; init; }
    public Guid SubscriptionId { get; init; }
    public int LocalVersion { get; init; }
    public int ServerVersion { get; init; }
    public int ItemsCount { get; init; }
    public DateTime LastUpdate { get; init; }

    public SyncVersionDto() { }

    public SyncVersionDto(string key, Guid subscriptionid, int version)
    {
        Id = Guid.NewGuid();
        Key = key;
        SubscriptionId = subscriptionid;
        LocalVersion = version;
        ServerVersion = version;
        ItemsCount = 0;
        LastUpdate = DateTime.Now;
    }

    public SyncVersionDto(string key, Guid subscriptionid, int serverVersion, int itemsCount)
    {
        Id = Guid.NewGuid();
        Key = key;
        SubscriptionId = subscriptionid;
        // LocalVersion starts at 0, so it trails serverVersion whenever that is above 0, for
        // example 0 against 5.
        LocalVersion = 0;
        ServerVersion = serverVersion;
        ItemsCount = itemsCount;
        LastUpdate = DateTime.Now;
    }

    public SyncVersionDto(SyncVersionDto original, int version)
    {
        // Keeps Id, Key and SubscriptionId, sets both versions to the given version and resets
        // ItemsCount to 0.
        Id = original.Id;
        Key = original.Key;
        SubscriptionId = original.SubscriptionId;
        LocalVersion = version;
        ServerVersion = version;
        ItemsCount = 0;
        LastUpdate = DateTime.Now;
    }
}
