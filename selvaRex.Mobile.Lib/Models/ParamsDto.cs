/*
 * Key/value row of the SQLite "Params" table, with one row per Key.
 */
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("Params")]
public record ParamsDto
{
    public ParamsDto() { }

    public ParamsDto(string key, string value)
    {
        Key = key;
        Value = value;
    }

    /// <summary>
    /// Chains to the key/value constructor; the other constructors leave IsSettings false.
    /// </summary>
    public ParamsDto(string key, string value, bool isSettings) : this(key, value)
    {
        IsSettings = isSettings;
    }

    [PrimaryKey]
    public string Key { get; init; }
    public string Value { get; init; }
    public bool IsSettings { get; init; }
}
