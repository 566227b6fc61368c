/*
 * Defines a page with no logic; InitializeComponent builds its layout from markup.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class GalleryPage : ContentPage
{

    public GalleryPage()
    {
        InitializeComponent();
    }

}
