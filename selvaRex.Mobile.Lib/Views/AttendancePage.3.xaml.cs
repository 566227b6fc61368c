/*
 * Binds the attendance page's named controls to AttendancePageViewModel properties, addressed
 * through nameof. Every path is resolved against the page's BindingContext, which this method does
 * not set.
 */
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;
using Nexsoft.Mobile.Framework.MVVM;

namespace selvaRex.Mobile.Lib.Views;

public partial class AttendancePage : ContentPage
{
    void ApplyBindings()
    {
        SetBinding(TitleProperty, new Binding(nameof(AttendancePageViewModel.Title)));

        RefreshLayout.SetBinding(RefreshView.CommandProperty, new Binding(nameof(AttendancePageViewModel.RefreshCommand)));
        RefreshLayout.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(AttendancePageViewModel.IsBusy)));

        LoadingLable.SetBinding(Label.TextProperty, new Binding(nameof(AttendancePageViewModel.LoadingText)));

        // While MessageType equals Busy, LoadList is shown and spinning; when the value differs,
        // the trigger's setters are undone and the defaults return.
        var busyTrigger = new DataTrigger(typeof(ActivityIndicator))
        {
            Binding = new Binding(nameof(AttendancePageViewModel.MessageType)),
            Value = MessageType.Busy
        };
        busyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
        busyTrigger.Setters.Add(new Setter { Property = ActivityIndicator.IsRunningProperty, Value = true });
        LoadList.Triggers.Add(busyTrigger);

        messageTitle.SetBinding(Label.TextProperty, new Binding(nameof(AttendancePageViewModel.Message)));
        messageDescription.SetBinding(Label.TextProperty, new Binding(nameof(AttendancePageViewModel.MessageDescription)));

        ChildrenList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(AttendancePageViewModel.Children)));
        // The child selector and the selected name (next lines) share the IsParent flag, so both
        // show or hide together.
        ChildrenList.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AttendancePageViewModel.IsParent)));

        SelectedChildLabel.SetBinding(Label.TextProperty, new Binding(nameof(AttendancePageViewModel.SelectedChildName)));
        SelectedChildLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AttendancePageViewModel.IsParent)));

        AttendanceList.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(AttendancePageViewModel.Datasource)));

        // The panel's visibility follows the view model's empty flag, not the list's item count.
        MessagePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AttendancePageViewModel.MessageEmptyVisible)));
    }
}
