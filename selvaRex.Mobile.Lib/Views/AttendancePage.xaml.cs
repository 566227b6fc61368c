/*
 * Keeps at most one attendance group expanded at a time. When a different group starts expanding,
 * every other group is collapsed, that group is expanded, and its result is stored in
 * expandedGroup for the next comparison.
 */
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.DataSource.Extensions;
using Syncfusion.Maui.ListView;

namespace selvaRex.Mobile.Lib.Views;

public partial class AttendancePage : ContentPage
{
    private GroupResult expandedGroup;

    public AttendancePage()
    {
        InitializeComponent();
    }

    private void listView_GroupExpanding(object sender, GroupExpandCollapseChangingEventArgs e)
    {
        if (e.Groups.Count > 0)
        {
            // Only the first group reported by the event is considered.
            var group = e.Groups[0] as GroupResult;

            // Collapse the previous group when a new group is expanded
            if (group.Key != expandedGroup?.Key)
            {
                // Expects DataSource.Groups to be a List<GroupResult>; the cast throws for any
                // other type.
                foreach (var item in (List<GroupResult>)this.listView.DataSource.Groups)
                {
                    if (group.Key != item.Key)
                    {
                        this.listView.CollapseGroup(item);
                    }
                }

                expandedGroup = group;

                this.listView.ExpandGroup(expandedGroup);
            }
        }
    }

    private void listView_GroupCollapsing(object sender, GroupExpandCollapseChangingEventArgs e)
    {

    }
}
