/*
 * Stores a name in Latin and Arabic script; the single-argument constructor derives the Arabic
 * form by transliterating the Latin text.
 */
using Nexsoft.Core.Utilities;

namespace selvaRex.Mobile.Lib.Models;

public record Name
{
    public string? Latin { get; init; }
    public string? Arabic { get; init; }
    public Name() { }
    public Name(string? name)
    {
        Latin = name;
        Arabic = TransLiterated.LatinToArabic(name);
    }
    public Name(string? latin, string? arabic)
    {
        Latin = latin;
        Arabic = arabic;
    }
    public override string ToString() => Latin!;
}
