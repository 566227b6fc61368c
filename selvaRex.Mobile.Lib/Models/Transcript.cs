/*
 * Extends the shared transcript fields with raw file bytes, rebuilt from UTF-8 JSON.
 */
using System.Text;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;
public record Transcript : TranscriptBase
{
    public byte[]? Content { get; init; }

    public static Transcript? Get(byte[] data)
    {
        return JsonConvert.DeserializeObject<Transcript>(Encoding.UTF8.GetString(data));
    }
}
