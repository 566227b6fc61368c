/*
 * Counts two categories as equal when their codes match, ignoring name and color.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public sealed class NewsCategoryEqualityComparer : IEqualityComparer<NewsCategory>
    {
        public bool Equals(NewsCategory? x, NewsCategory? y) => x!.Code == y!.Code;
        public int GetHashCode(NewsCategory obj) => obj.Code.GetHashCode();
    }
}
