/*
 * A news category with a numeric code, a multilingual name and a color string. The color is parsed
 * into a MAUI color for drawing or written out as a CSS border rule.
 */
using selvaRex.Mobile.Abstractions;

namespace selvaRex.Mobile.Lib.Models
{
    public record NewsCategory
    {
        private readonly int code;
        private readonly Language name;
        private string color;
        public int Code
        {
            get => code;
            init => code = value;
        }
        public Language Name
        {
            get => name;
            init => name = value;
        }
        public string Color
        {
            get => color;
            set => color = value;
        }

        /// <summary>
        /// Parses the stored string on every read, so "#000" gives black.
        /// </summary>
        public Microsoft.Maui.Graphics.Color GetColor => Microsoft.Maui.Graphics.Color.Parse(Color);

        public NewsCategory()
        {
        }

        public NewsCategory(int code, Language name, string color)
        {
            Code = code;
            Name = name;
            Color = color;
        }

        public NewsCategory(NewsCategoryDto m)
        {
            // A null DTO yields code 0, an empty Language and "#000".
            Code = m?.Code ?? default;
            Name = m is null ? new() : new Language(m.Fr, m.Ar, m.En, m.Sp);
            Color = m is null ? "#000" : m.Color;
        }

        /// <summary>
        /// For example, "#f00" gives "border-left-color:#f00;".
        /// </summary>
        public string ColorStyle => $"border-left-color:{Color};";
    }
}
