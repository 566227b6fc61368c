/*
 * A page whose constructor only builds its layout through InitializeComponent.
 */
namespace selvaRex.Mobile.Lib.Views;

public partial class SchoolbagMatierePage : ContentPage
{
    public SchoolbagMatierePage()
    {
        InitializeComponent();
    }
}
