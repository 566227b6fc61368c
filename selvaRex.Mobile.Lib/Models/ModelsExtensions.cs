/*
 * Extension methods turn per-language texts into either a Language value holding four strings or a
 * single string for the current UI culture. The Language-returning methods take the first entry
 * found for each language. They fill any missing language from a shared fallback, except Author,
 * which transliterates between French and Arabic instead. The string-returning methods choose by
 * CurrentCulture and return an empty string when nothing is found. Null input yields a default
 * Language, an empty string or false.
 */
namespace selvaRex.Mobile.Lib.Models;
using Nexsoft.Core.Utilities;
internal static class ModelsExtensions
{
    /// <summary>
    /// Reads all four keys with the indexer, so a dictionary lacking any of these LangEnum keys
    /// throws KeyNotFoundException; a key present with a null value counts as missing.
    /// </summary>
    public static Language Language(this Dictionary<LangEnum, string?> l)
    {
        if (l is null)
            return new Language();
        var f = l[LangEnum.French];
        var a = l[LangEnum.Arabic];
        var e = l[LangEnum.English];
        var s = l[LangEnum.Spanish];
        // The fallback is the first non-null value in French, Arabic, English, Spanish order; e.g.
        // only English "Hello" makes all four slots "Hello".
        var o = f ?? a ?? e ?? s!;
        return new Language(f ?? o, a ?? o, e ?? o, s ?? o);
    }
    /// <summary>
    /// Same fallback as the dictionary overload, but a language with no item counts as missing, and
    /// only the first item per language is used.
    /// </summary>
    public static Language Language(this IEnumerable<LanguageItem>? items)
    {
        if (items is null)
            return new Language();
        var f = items.Where(x => x.Lang == LangEnum.French).Select(x => x.Value).FirstOrDefault();
        var a = items.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Value).FirstOrDefault();
        var e = items.Where(x => x.Lang == LangEnum.English).Select(x => x.Value).FirstOrDefault();
        var s = items.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Value).FirstOrDefault();
        var o = f ?? a ?? e ?? s!;
        return new Language(f ?? o, a ?? o, e ?? o, s ?? o);
    }
    /// <summary>
    /// Title and Description apply the identical fallback to the matching NewsLangDto field.
    /// </summary>
    public static Language Title(this IEnumerable<NewsLangDto>? l)
    {
        if (l is null)
            return new Language();
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Title).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Title).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Title).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Title).FirstOrDefault();
        var o = f ?? a ?? e ?? s!;
        return new Language(f ?? o, a ?? o, e ?? o, s ?? o);
    }
    public static Language Description(this IEnumerable<NewsLangDto>? l)
    {
        if (l is null)
            return new Language();
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Description).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Description).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Description).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Description).FirstOrDefault();
        var o = f ?? a ?? e ?? s!;
        return new Language(f ?? o, a ?? o, e ?? o, s ?? o);
    }
    /// <summary>
    /// A missing Arabic author is transliterated from French, and a missing French author is
    /// transliterated from Arabic; the fallback text used by the other methods is not applied here.
    /// </summary>
    public static Language Author(this IEnumerable<NewsLangDto>? l)
    {
        if (l is null)
            return new Language();
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Author).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Author).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Author).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Author).FirstOrDefault();
        if (a is null && f != null)
            a = TransLiterated.LatinToArabic(f);
        else if (f is null && a != null)
            f = TransLiterated.ArabicToLatin(a);
        // Runs after transliteration, so an Arabic-only author also gives English and Spanish the
        // Latin form; when neither French nor Arabic exists, missing English or Spanish stays
        // null.
        if (e is null && f != null)
            e = f;
        if (s is null && f != null)
            s = f;
        return new Language(f, a, e, s);
    }
    /// <summary>
    /// Picks the text for CurrentCulture's two-letter language; any culture other than fr, ar, en
    /// or es uses French, and a null pick falls back to the first non-null in French, Arabic,
    /// English, Spanish order, else an empty string.
    /// </summary>
    public static string Subject(this IEnumerable<EventLangDto>? l)
    {
        if (l is null)
            return string.Empty;
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Subject).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Subject).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Subject).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Subject).FirstOrDefault();
        var o = f ?? a ?? e ?? s ?? string.Empty;
        // E.g. culture "es" with only French "Bonjour": r is null, so o, "Bonjour", is returned;
        // culture "de" goes straight to French.
        var r = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName switch
        {
            "fr" => f,
            "ar" => a,
            "en" => e,
            "es" => s,
            _ => f,
        };
        return r ?? o;
    }
    /// <summary>
    /// Same culture selection and fallback as Subject.
    /// </summary>
    public static string Description(this IEnumerable<EventLangDto>? l)
    {
        if (l is null)
            return string.Empty;
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Description).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Description).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Description).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Description).FirstOrDefault();
        var o = f ?? a ?? e ?? s ?? string.Empty;
        var r = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName switch
        {
            "fr" => f,
            "ar" => a,
            "en" => e,
            "es" => s,
            _ => f,
        };
        return r ?? o;
    }
    /// <summary>
    /// Same culture selection and fallback as Subject.
    /// </summary>
    public static string Detail(this IEnumerable<EventLangDto>? l)
    {
        if (l is null)
            return string.Empty;
        var f = l.Where(x => x.Lang == LangEnum.French).Select(x => x.Detail).FirstOrDefault();
        var a = l.Where(x => x.Lang == LangEnum.Arabic).Select(x => x.Detail).FirstOrDefault();
        var e = l.Where(x => x.Lang == LangEnum.English).Select(x => x.Detail).FirstOrDefault();
        var s = l.Where(x => x.Lang == LangEnum.Spanish).Select(x => x.Detail).FirstOrDefault();
        var o = f ?? a ?? e ?? s ?? string.Empty;
        var r = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName switch
        {
            "fr" => f,
            "ar" => a,
            "en" => e,
            "es" => s,
            _ => f,
        };
        return r ?? o;
    }
    /// <summary>
    /// True when at least one entry, in any language, has a Detail that IsNotNullOrEmpty accepts,
    /// regardless of the current culture.
    /// </summary>
    public static bool HasDetail(this IEnumerable<EventLangDto>? l)
    {
        if (l is null)
            return false;
        return l.Any(x => x.Detail.IsNotNullOrEmpty());
    }
    /// <summary>
    /// Unknown values map to "fr"; Spanish yields "sp", which is not the "es" culture name Subject
    /// matches.
    /// </summary>
    public static string Code(this LangEnum l)
    {
        return l switch
        {
            LangEnum.French => "fr",
            LangEnum.Arabic => "ar",
            LangEnum.English => "en",
            LangEnum.Spanish => "sp",
            _ => "fr",
        };
    }
}
