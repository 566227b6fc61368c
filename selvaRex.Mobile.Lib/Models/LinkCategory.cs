/*
 * Models a link category as an integer code with a localized name, plus a comparer keyed only on
 * the code.
 */
namespace selvaRex.Mobile.Lib.Models;

#region LinkCategory
public record LinkCategory
{
    public int Code { get; init; }
    public Language Name { get; init; }

    public LinkCategory() { }

    public LinkCategory(int code, Language name)
    {
        Code = code;
        Name = name;
    }
}
public sealed class LinkCategoryEqualityComparer : IEqualityComparer<LinkCategory>
{
    /// <summary>
    /// Names are ignored, so two categories with the same code but different names count as equal.
    /// </summary>
    public bool Equals(LinkCategory x, LinkCategory y) => x.Code == y.Code;
    public int GetHashCode(LinkCategory obj) => obj.Code.GetHashCode();
}
#endregion
