/*
 * Describes the route and page type a feature opens. New creates the page, IsRoot flags it as the
 * root, and AddRelated appends linked pages; each returns the same instance, so the calls chain.
 */
namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// The page a feature opens, with the pages reached from it.
/// </summary>
public class FeaturePage
{
    /// <summary>
    /// Private, so instances come only through New.
    /// </summary>
    private FeaturePage(string route, Type pageType)
    {
        Route = route;
        PageType = pageType;
    }

    public string Route { get; }
    public Type PageType { get; }
    public bool Root { get; private set; }
    public List<PageRelated> Related { get; } = [];
    public FeaturePage Insatnce => this;

    public static FeaturePage New(string route, Type pageType) => new(route, pageType);

    public FeaturePage IsRoot()
    {
        Root = true;
        return this;
    }

    public FeaturePage AddRelated(string route, Type pageType)
    {
        Related.Add(new PageRelated(route, pageType));
        return this;
    }
}
