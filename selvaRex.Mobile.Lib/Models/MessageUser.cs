/*
 * Describes a message correspondent, with a placeholder factory and a parser for a JSON list of
 * users.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Views;
using System.Text;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;

public record MessageUser
{
    public MessageCategory MessageType { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? Type { get; set; }

    public string? Value { get; set; }

    public bool CanRespond { get; set; }
    
    /// <summary>
    /// Each read builds a new placeholder, so a caller that changes it affects no other caller.
    /// </summary>
    public static MessageUser Unknown => new() { Type = "XU", Value = Guid.Empty.ToString(), Name = "Inconnu" };

    /// <summary>
    /// Decodes the bytes as UTF-8, then deserializes a JSON array; a JSON null yields null.
    /// </summary>
    public static IEnumerable<MessageUser> Get(byte[] data) => JsonConvert.DeserializeObject<IEnumerable<MessageUser>>(Encoding.UTF8.GetString(data));
}
