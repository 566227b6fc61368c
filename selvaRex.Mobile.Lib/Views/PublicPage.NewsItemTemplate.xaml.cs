/*
 * Builds one news card for the public page's list: a picture with the title laid over it, then the
 * date and description below. The whole card can be tapped and sends the item's UId to a command
 * found on the page's view model, while every other binding reads the news item itself.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class PublicPage : global::Microsoft.Maui.Controls.ContentPage
{
    private sealed partial class NewsItemTemplate
    {
        internal object LoadDataTemplate()
        {
            var __typeArg0 = typeof(global::selvaRex.Mobile.Lib.ViewModels.PublicPageViewModel);
            var __tap0 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            // The card's BindingContext is the news item, so the command is looked up on the
            // nearest ancestor whose BindingContext is a PublicPageViewModel; a plain path would
            // look for ShowNewsCommand on the item.
            __tap0.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ShowNewsCommand", source: new global::Microsoft.Maui.Controls.RelativeBindingSource(global::Microsoft.Maui.Controls.RelativeBindingSourceMode.FindAncestorBindingContext, __typeArg0)));
            // No source is set here, so UId comes from the tapped item and becomes the command
            // parameter.
            __tap0.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new global::Microsoft.Maui.Controls.Binding("UId"));
            var __border0 = new global::Microsoft.Maui.Controls.Border();
            // Starting at row 0 and spanning two rows, the image fills rows 0 and 1; row 1 has no
            // other child.
            global::Microsoft.Maui.Controls.Grid.SetRowSpan(__border0, 2);
            __border0.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "BorderImageStyle");
            // The idiom value picks 230 on phones, 400 on tablets and -1, meaning no requested
            // height, on any other idiom.
            var __img0 = new global::Microsoft.Maui.Controls.Image() { Aspect = global::Microsoft.Maui.Aspect.AspectFill, HeightRequest = new global::Microsoft.Maui.Controls.OnIdiom<double>() { Phone = 230d, Tablet = 400d, Default = -1d } };
            __img0.SetBinding(global::Microsoft.Maui.Controls.Image.SourceProperty, new global::Microsoft.Maui.Controls.Binding("Picture"));
            // This title has no row set, so it sits in row 0 on top of the picture. White bold
            // text with a dark shadow keeps it readable over the image, and MaxLines caps it at
            // two lines.
            var __lbl0 = new global::Microsoft.Maui.Controls.Label() { TextColor = global::Microsoft.Maui.Graphics.Colors.White, VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Start, FontSize = 15.0, Padding = new global::Microsoft.Maui.Thickness(5, 3), FontAttributes = global::Microsoft.Maui.Controls.FontAttributes.Bold, LineBreakMode = global::Microsoft.Maui.LineBreakMode.WordWrap, MaxLines = 2, LineHeight = 1.1d };
            __lbl0.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Title"));
            __lbl0.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "TitleStyle");
            var __shd0 = new global::Microsoft.Maui.Controls.Shadow() { Brush = global::Microsoft.Maui.Controls.Brush.Black, Offset = new global::Microsoft.Maui.Graphics.Point(1.0, 1.0), Radius = 2f, Opacity = 0.90f };
            __lbl0.Shadow = __shd0;
            var __lbl1 = new global::Microsoft.Maui.Controls.Label() { };
            __lbl1.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("GetDate"));
            __lbl1.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "CommentStyle");
            var __lbl2 = new global::Microsoft.Maui.Controls.Label() { TextType = global::Microsoft.Maui.TextType.Html };
            // The text is read as HTML, and the format appends an ellipsis: a description "Rain
            // today" shows as "Rain today...".
            __lbl2.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Description", stringFormat: "{0}..."));
            __lbl2.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "DescriptionStyle");
            var __vsl0 = new global::Microsoft.Maui.Controls.VerticalStackLayout();
            // The date and description stack in row 2, below the picture.
            global::Microsoft.Maui.Controls.Grid.SetRow(__vsl0, 2);
            __vsl0.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "VSLBackgroundStyle");
            __vsl0.Children.Add(__lbl1);
            __vsl0.Children.Add(__lbl2);
            var __grid0 = new global::Microsoft.Maui.Controls.Grid { Margin = new global::Microsoft.Maui.Thickness(0.00), RowDefinitions = new global::Microsoft.Maui.Controls.RowDefinitionCollection{new global::Microsoft.Maui.Controls.RowDefinition(global::Microsoft.Maui.GridLength.Auto),
				new global::Microsoft.Maui.Controls.RowDefinition(global::Microsoft.Maui.GridLength.Auto),
				new global::Microsoft.Maui.Controls.RowDefinition(global::Microsoft.Maui.GridLength.Auto),}, GestureRecognizers = { __tap0 } };
            __border0.Content = __img0;
            __grid0.Children.Add(__border0);
            __grid0.Children.Add(__lbl0);
            __grid0.Children.Add(__vsl0);
            return __grid0;
        }
    }
}
