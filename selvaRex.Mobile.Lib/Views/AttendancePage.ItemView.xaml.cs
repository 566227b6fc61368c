/*
 * Builds the view for one attendance entry, with labels bound to the item's time, type, course and
 * teacher above a one-unit separator. CreateItemLabel gives each label the same layout and its
 * theme colours. Whether the teacher column shows depends on the page view model, not the item.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace selvaRex.Mobile.Lib.Views;

public partial class AttendancePage : ContentPage
{

    private Grid CreateAttendanceItemView()
    {
        // Row 0 takes all remaining height for the content and row 1 is fixed at 1 unit for the
        // separator.
        var itemGrid = new Grid
        {
            Margin = new Thickness(5),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(1))
            }
        };

        // Time and type get fixed widths of 40 and 60, and course and teacher split the rest
        // equally, so 300 units of width give each 100.
        var columnsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(60)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var dateLabel = CreateItemLabel(0, "PrimaryTextLightColor", "PrimaryTextDarkColor");
        // Shows only the 24-hour time, so a Date at 14:05 on any day renders as "14:05".
        dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(AttendanceInfo.Date), stringFormat: "{0:HH:mm}"));
        columnsGrid.Children.Add(dateLabel);

        var typeLabel = CreateItemLabel(1, "HighlightLightColor", "HighlightDarkColor");
        typeLabel.SetBinding(Label.TextProperty, new Binding(nameof(AttendanceInfo.TypeName)));
        columnsGrid.Children.Add(typeLabel);

        var courseLabel = CreateItemLabel(2, "PrimaryTextLightColor", "PrimaryTextDarkColor");
        courseLabel.SetBinding(Label.TextProperty, new Binding(nameof(AttendanceInfo.Course)));
        columnsGrid.Children.Add(courseLabel);

        var teacherLabel = CreateItemLabel(3, "PrimaryTextLightColor", "PrimaryTextDarkColor");
        teacherLabel.SetBinding(Label.TextProperty, new Binding(nameof(AttendanceInfo.Teacher)));
        // The source is the nearest ancestor whose binding context is AttendancePageViewModel, so
        // one flag shows or hides the teacher column in every row.
        teacherLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("TeacherVisible",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AttendancePageViewModel))));
        columnsGrid.Children.Add(teacherLabel);

        itemGrid.Children.Add(columnsGrid);

        var separator = new StackLayout
        {
            BackgroundColor = Color.FromRgb(228, 228, 228),
            HeightRequest = 1
        };
        // The inner grid has no row set, so it stays in row 0 above this separator.
        Grid.SetRow(separator, 1);
        itemGrid.Children.Add(separator);

        return itemGrid;
    }

    private Label CreateItemLabel(int column, string lightColorKey, string darkColorKey)
    {
        var label = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center,
            FontSize = 11
        };
        Grid.SetColumn(label, column);
        // The text switches between the two resource colours when the app theme changes between
        // light and dark.
        label.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource(lightColorKey), (Color)FindResource(darkColorKey));
        return label;
    }
}
