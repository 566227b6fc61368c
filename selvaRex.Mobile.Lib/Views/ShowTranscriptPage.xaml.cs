/*
 * Page code-behind whose constructor only builds the layout declared in its XAML.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class ShowTranscriptPage : ContentPage
{

    public ShowTranscriptPage()
    {
        InitializeComponent();
    }

}
