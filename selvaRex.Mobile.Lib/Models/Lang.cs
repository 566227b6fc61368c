/*
 * Describes a UI language as an enum value, a short code and a display name. The private
 * constructor means only the four static properties create instances.
 */
namespace selvaRex.Mobile.Lib.Models;
public record Lang
{
    private Lang(LangEnum value, string code, string name)
    {
        Value = value;
        Code = code;
        Name = name;
    }
    public LangEnum Value { get; private set; }
    public string Code { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// Each read builds a new record, but record equality compares values, so two French reads are
    /// equal.
    /// </summary>
    public static Lang French => new(LangEnum.French, "fr", "Français");
    public static Lang Arabic => new(LangEnum.Arabic, "ar", "عربي");
    public static Lang English => new(LangEnum.English, "en", "English");
    public static Lang Spanish => new(LangEnum.Spanish, "sp", "Española");

    public static Lang Get(LangEnum lang) => lang switch
    {
        LangEnum.Arabic => Arabic,
        LangEnum.English => English,
        LangEnum.Spanish => Spanish,
        _ => French,
    };

    /// <summary>
    /// Any unmatched code, including null, falls back to French.
    /// </summary>
    public static Lang Get(string lang) => lang switch
    {
        "ar" => Arabic,
        "en" => English,
        "sp" => Spanish,
        _ => French,
    };
}
