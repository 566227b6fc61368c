/*
 * Row of the SQLite "Stream_Queue" table pairing a unique queue name with a long offset.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Stream_Queue")]
public record SteamQueueDto
{
    public SteamQueueDto() { }

    public SteamQueueDto(string name, long offset)
    {
        Name = name;
        Offset = offset;
    }

    [PrimaryKey]
    public string Name { get; init; }
    public long Offset { get; init; }
}
