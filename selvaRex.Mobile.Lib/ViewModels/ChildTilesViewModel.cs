/*
 * Base for the per-child pages. It fills tile items for the parent's children and keeps the
 * selected child in step with Session.CurrentChildId, so a choice made on one page carries over to
 * the next page that loads.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

// Shared part of the per-child feature pages: the child tiles, the selected child and the empty-list flag.
public abstract partial class ChildTilesViewModel : AppViewModelBase
{
    [ObservableProperty] private bool isParent;
    [ObservableProperty] private Guid? selectedChild;
    [ObservableProperty] private string selectedChildName;
    [ObservableProperty] private bool messageEmptyVisible;

    public ObservableCollection<TileInfo> Children { get; } = [];

    protected Guid Sub => Session.CurrentSubscription.Id;

    /// <summary>
    /// A parent gets one tile per child that has the feature. A child whose Features is null is
    /// still included. For any other profile, Children stays empty and the stored child id is
    /// selected again.
    /// </summary>
    protected void LoadChildren(FeatureEnum feature, Func<Guid, string> subTitle = null)
    {
        Children.Clear();
        IsParent = Session.CurrentSubscription?.Profile == Profile.Parent;
        if (IsParent)
            foreach (var child in Session.CurrentSubscription.GetChildren().Where(c => c.Features?.Any(f => f.Enum == feature) ?? true))
                Children.Add(subTitle == null ? new TileInfo(child) : new TileInfo(child, subTitle(child.Id)));
        // Keeps an existing session choice. The first tile is used only when nothing has been
        // chosen yet.
        Session.CurrentChildId ??= Children.FirstOrDefault()?.Id;
        SelectChild(Session.CurrentChildId);
    }

    /// <summary>
    /// Marks exactly the tile whose Id matches. A null or unknown id clears every mark and sets the
    /// name to null.
    /// </summary>
    protected void SelectChild(Guid? childId)
    {
        SelectedChild = childId;
        Session.CurrentChildId = childId;
        foreach (var c in Children)
            c.IsSelected = c.Id == childId;
        SelectedChildName = Children.FirstOrDefault(c => c.Id == childId)?.Title;
    }
}
