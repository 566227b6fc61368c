/*
 * Constructs the page and builds the content of the popup for choosing teachers. The popup has a
 * child picker row, a prompt, and a 250-high scrolling teacher list. The picker binds to Children
 * and SelectedChild. Its SelectionChanged handler asks the view model to load that child's
 * teachers, which then fill the list through the ChildTeachers binding.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Inputs;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage : ContentPage
{
    public NewMakeAppointmentPage()
    {
        // Stored in the page dictionary before InitializeComponent runs, so any page-level lookup
        // of SwipeRed made while the page is built already finds this opaque red.
        Resources["SwipeRed"] = Color.FromArgb("#FFFF0000");
        InitializeComponent();
    }

    private DataTemplate CreateChildTeachersTemplate()
    {
        return new DataTemplate(() =>
        {
            var layout = new VerticalStackLayout
            {
                Margin = new Thickness(10, 20),
                Spacing = 5
            };

            var childGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star))
            };

            var childLabel = new Label
            {
                Text = "Enfant",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            childGrid.Children.Add(childLabel);

            var childComboBox = new SfComboBox
            {
                BackgroundColor = Colors.Transparent,
                DisplayMemberPath = "FirstName",
                TextMemberPath = "FirstName",
                IsClearButtonVisible = false
            };
            childComboBox.SetBinding(SfComboBox.ItemsSourceProperty, nameof(NewMakeAppointmentPageViewModel.Children));
            childComboBox.SetBinding(SfComboBox.SelectedItemProperty, nameof(NewMakeAppointmentPageViewModel.SelectedChild));
            Grid.SetColumn(childComboBox, 1);
            // The handler ignores a null SelectedItem, so clearing the picker does not reload
            // teachers.
            childComboBox.SelectionChanged += SfComboBox_SelectionChanged;
            childGrid.Children.Add(childComboBox);

            layout.Children.Add(childGrid);

            layout.Children.Add(new Label
            {
                Text = "Sélectionner les enseignants concernés"
            });

            var teachersScrollView = new ScrollView
            {
                HeightRequest = 250
            };

            var teachersLayout = new VerticalStackLayout();
            // BindableLayout creates one view per ChildTeachers item with the checked-item
            // template; the fixed-height ScrollView keeps a long list inside the popup.
            BindableLayout.SetItemTemplate(teachersLayout, CreateTeacherItemTemplate());
            teachersLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(NewMakeAppointmentPageViewModel.ChildTeachers));

            teachersScrollView.Content = teachersLayout;
            layout.Children.Add(teachersScrollView);

            return layout;
        });
    }
}
