using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;
/// <summary>
/// JSON notification payload record with byte-array deserialization.
/// </summary>
public record NotificationData(
    string Source,
    MessageType Type,
    string Key,
    string Title,
    string Subtitle,
    string? Description = null,
    string? Tag = null)
{
    /// <summary>
    /// Only Source, Type, Key, Tag and subs are written; Title, Subtitle and Description are left
    /// out.
    /// </summary>
    public string Data(Guid[] subs) =>
        JsonConvert.SerializeObject(new { Source, Type, Key, Tag, subs });

    public static NotificationData Get(byte[] data) =>
        JsonConvert.DeserializeObject<NotificationData>(System.Text.Encoding.UTF8.GetString(data));
}
