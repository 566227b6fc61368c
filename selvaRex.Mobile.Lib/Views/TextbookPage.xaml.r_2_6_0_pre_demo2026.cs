using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.Cards;
using Ctr = selvaRex.Mobile.Lib.ViewControls.Common;
using hlp = selvaRex.Mobile.Lib.Helpers;

namespace selvaRex.Mobile.Lib.Views;

public partial class TextbookPage : ContentPage
{
    public TextbookPage()
	{
		InitializeComponent();
        var dsAddMenu = new DataTemplate(() =>
        {
            var bxUnread = new BoxView
            {
                HeightRequest = 8,
                WidthRequest = 8,
                CornerRadius = new CornerRadius(80)
            };
            bxUnread.SetBinding(BoxView.ColorProperty, new Binding("Unread", converter: new UnreadColorConverter()));

            var lblSubject = new Label
            {
                Style = (Style)this.Resources["SubTitleStyle"],
                Margin = new Thickness(5,3)
            };
            lblSubject.SetBinding(Label.TextProperty, new Binding("Subject"));

            var lblType = new Label
            {
                Style = (Style)this.Resources["DescriptionStyle"],
                Margin = new Thickness(10, 2, 2 ,2),
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(lblType, 1);
            lblType.SetBinding(Label.TextProperty, new Binding("Type.Name"));

            var icDone = new Ctr::Icon
            {
                IsVisible = hlp::CltSettings.UseTextbookDone,
                Glyph = "\uE805",
                Style = (Style)this.Resources["IconStyle"],
                Size = 12,
                Margin = new Thickness(2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            icDone.SetBinding(Ctr::Icon.ColorProperty, new Binding("Done", converter : new ColorEnableDisableConverter()));
            Grid.SetRow(icDone, 1);
            Grid.SetColumn(icDone, 1);

            var svAddMenu = new SfCardView
            {
                Margin = new Thickness(2),
                VerticalOptions = LayoutOptions.FillAndExpand,
                IndicatorThickness = 2,
                Padding = new Thickness(5,0),
                Content = new Grid()
                {
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                    Children = {
                        new HorizontalStackLayout
                        {
                            Children = {
                                    bxUnread,
                                    lblSubject
                            }

                        },
                        lblType,

                        icDone
                    }
                }
            };
            svAddMenu.SetBinding(SfCardView.IndicatorColorProperty, new Binding("Type.Color"));

            return svAddMenu;
        });



        AddMenuView.ItemTemplate = dsAddMenu;
        
	}
}
