/*
 * Holds one optional string per supported language (French, Arabic, English, Spanish) in a
 * serializable dictionary and picks the entry to show from the current culture. Current maps the
 * culture's two-letter code to a LangEnum and falls back to French; Value and ToString read
 * through it. Resources builds an instance by looking up one resource key under four fixed
 * cultures. LanguageItem pairs a single language with its text.
 */
using Microsoft.Maui.ApplicationModel;
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record Language
{
    private static readonly IReadOnlyCollection<LangEnum> langs = new List<LangEnum> { LangEnum.French, LangEnum.Arabic, LangEnum.English, LangEnum.Spanish };
    [JsonInclude]
    public Dictionary<LangEnum, string?> dic = [];
    public Language() : base() { }
    public Language(string? value) : base()
    {
        dic.Add(LangEnum.French, value);
        dic.Add(LangEnum.Arabic, value);
        dic.Add(LangEnum.English, value);
        dic.Add(LangEnum.Spanish, value);
    }
    public Language(string? fr, string? ar, string? en, string? sp) : base()
    {
        dic.Add(LangEnum.French, fr);
        dic.Add(LangEnum.Arabic, ar);
        dic.Add(LangEnum.English, en);
        dic.Add(LangEnum.Spanish, sp);
    }
    /// <summary>
    /// Overwrites any existing entry instead of throwing. The constructors can use dic.Add because
    /// the dictionary is still empty when they run.
    /// </summary>
    public void Add(LangEnum lang, string? value) => dic[lang] = value;
    public string? this[LangEnum lang] => dic.TryGetValue(lang, out string? value) ? value : null;
    /// <summary>
    /// Throws if Lang.Get returns no value for the given string.
    /// </summary>
    public string? this[string? lang] => this[Lang.Get(lang)!.Value];
    public string? French { get => this[LangEnum.French]; set => dic[LangEnum.French] = value; }
    public string? Arabic { get => this[LangEnum.Arabic]; set => dic[LangEnum.Arabic] = value; }
    public string? English { get => this[LangEnum.English]; set => dic[LangEnum.English] = value; }
    public string? Spanish { get => this[LangEnum.Spanish]; set => dic[LangEnum.Spanish] = value; }
    public string? Value { get => this[Current]; set => dic[Current] = value; }
    /// <summary>
    /// Returns the current language's entry, which is null when that entry is missing; IsEmpty
    /// treats null as empty.
    /// </summary>
    public override string ToString() => this[Current]!;
    /// <summary>
    /// Parent and Student build a new instance on each access, so changing one result does not
    /// affect later reads.
    /// </summary>
    public static Language Parent => new("Parent", "ولي أمر", "Parent", "Padre");
    public static Language Student => new("Étudiant", "تلميذ", "Student", "Alumno");

    public static Language Resources(string key) => new(selvaRex.Mobile.Lib.Resources.AppResources.ResourceManager.GetString(key, Helpers.LocalizationResourceManager.FrCulture),
        selvaRex.Mobile.Lib.Resources.AppResources.ResourceManager.GetString(key, Helpers.LocalizationResourceManager.ArCulture),
        selvaRex.Mobile.Lib.Resources.AppResources.ResourceManager.GetString(key, Helpers.LocalizationResourceManager.EnCulture),
        selvaRex.Mobile.Lib.Resources.AppResources.ResourceManager.GetString(key, Helpers.LocalizationResourceManager.EsCulture));

    /// <summary>
    /// True when at least one non-null item has non-empty text for lang; an empty items array gives
    /// false.
    /// </summary>
    public static bool HasLanguage(LangEnum lang, params Language?[] items) => items.Any() && items.Any(x => x is not null && !String.IsNullOrEmpty(x[lang]));

    /// <summary>
    /// For example, "es-MX" maps to Spanish, while "de-DE" or any other unlisted language maps to
    /// French.
    /// </summary>
    public static LangEnum Current => System.Globalization.CultureInfo.CurrentCulture?.TwoLetterISOLanguageName switch
    {
        "fr" => LangEnum.French,
        "ar" => LangEnum.Arabic,
        "en" => LangEnum.English,
        "es" => LangEnum.Spanish,
        _ => LangEnum.French
    };
    /// <summary>
    /// Only Arabic is treated as right-to-left.
    /// </summary>
    public static bool RTL => System.Globalization.CultureInfo.CurrentCulture?.TwoLetterISOLanguageName == "ar";
    public static IEnumerable<LangEnum> AllLanguages() => langs;
    internal bool IsEmpty() => String.IsNullOrWhiteSpace(ToString());
}

public record LanguageItem
{
    public LangEnum Lang { get; init; }
    public string? Value { get; init; }
    public LanguageItem() { }
    public LanguageItem(LangEnum lang, string? value)
    {
        Lang = lang;
        Value = value;
    }
}
