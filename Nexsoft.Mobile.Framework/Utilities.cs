// The maker's core utilities: header value conversion, name transliteration, fingerprints.
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Nexsoft.Core.Utilities
{
    public static class Converter
    {
        // "3" or "Inbox" to an enum, a Guid, a number, a date...; "" to null for a nullable type.
        public static object Convert(string value, Type type) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
    }

    public static class TransLiterated
    {
        static readonly (string Latin, string Arabic)[] latin =
        [
            ("ch", "ش"), ("sh", "ش"), ("kh", "خ"), ("gh", "غ"), ("th", "ث"), ("dh", "ذ"), ("ou", "و"), ("oo", "و"),
            ("a", "ا"), ("b", "ب"), ("c", "ك"), ("d", "د"), ("e", ""), ("é", "ي"), ("è", ""), ("f", "ف"), ("g", "ج"), ("h", "ح"),
            ("i", "ي"), ("j", "ج"), ("k", "ك"), ("l", "ل"), ("m", "م"), ("n", "ن"), ("o", ""), ("p", "ب"), ("q", "ق"), ("r", "ر"),
            ("s", "س"), ("t", "ت"), ("u", "و"), ("v", "ف"), ("w", "و"), ("x", "كس"), ("y", "ي"), ("z", "ز"),
        ];

        static readonly Dictionary<char, string> arabic = new()
        {
            ['ا'] = "a", ['أ'] = "a", ['إ'] = "i", ['آ'] = "a", ['ب'] = "b", ['ت'] = "t", ['ث'] = "th", ['ج'] = "j", ['ح'] = "h",
            ['خ'] = "kh", ['د'] = "d", ['ذ'] = "dh", ['ر'] = "r", ['ز'] = "z", ['س'] = "s", ['ش'] = "ch", ['ص'] = "s", ['ض'] = "d",
            ['ط'] = "t", ['ظ'] = "z", ['ع'] = "a", ['غ'] = "gh", ['ف'] = "f", ['ق'] = "q", ['ك'] = "k", ['ل'] = "l", ['م'] = "m",
            ['ن'] = "n", ['ه'] = "h", ['ة'] = "a", ['و'] = "ou", ['ي'] = "i", ['ى'] = "a", ['ء'] = "", ['ئ'] = "", ['ؤ'] = "",
        };

        // A vowel opening a word is written with an alif; inside a word "e" and "o" are short vowels and are dropped, a doubled letter is written once.
        public static string LatinToArabic(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var s = name.ToLowerInvariant();
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length;)
            {
                bool start = i == 0 || !char.IsLetter(s[i - 1]);
                if (!start && s[i] == s[i - 1]) { i++; continue; }
                var m = latin.FirstOrDefault(x => string.CompareOrdinal(s, i, x.Latin, 0, x.Latin.Length) == 0);
                if (m.Latin is null) { sb.Append(s[i++]); continue; }
                if (start && "aeéèiou".Contains(m.Latin[0])) sb.Append(m.Latin[0] == 'i' ? "إ" : "ا");
                if (!start || m.Latin[0] != 'a') sb.Append(m.Arabic);
                i += m.Latin.Length;
            }
            return sb.ToString();
        }

        // Letter by letter, short-vowel marks dropped, each word capitalised; و and ي open a word as W and Y.
        public static string ArabicToLatin(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder();
            foreach (var c in name)
            {
                if (c >= '\u064B' && c <= '\u0652') continue;
                bool start = sb.Length == 0 || !char.IsLetter(sb[^1]);
                var l = start && c == 'و' ? "w" : start && c == 'ي' ? "y" : arabic.TryGetValue(c, out var v) ? v : c.ToString();
                sb.Append(start ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(l) : l);
            }
            return sb.ToString();
        }
    }
}

namespace Nexsoft.Core.Utilities.Fingerprint
{
    public enum Algorithms { SHA1 }

    // Hashes the chosen properties (invariant text, in order) into a lower-case hex string.
    public class FingerprintBuilder<T>
    {
        readonly List<Func<T, object>> parts = [];

        public static FingerprintBuilder<T> Builder() => new();

        public FingerprintBuilder<T> For<TProperty>(Func<T, TProperty> property)
        {
            parts.Add(x => property(x));
            return this;
        }

        public Func<T, string> Build(Algorithms algorithm) => x =>
        {
            var text = string.Join('\u001f', parts.Select(p => System.Convert.ToString(p(x), CultureInfo.InvariantCulture)));
            var bytes = Encoding.UTF8.GetBytes(text);
            return System.Convert.ToHexStringLower(algorithm switch { Algorithms.SHA1 => SHA1.HashData(bytes), _ => throw new NotSupportedException() });
        };
    }
}
