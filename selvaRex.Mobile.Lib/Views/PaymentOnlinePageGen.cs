/*
 * Defines a MAUI content page whose constructor builds its controls through InitializeComponent.
 */
namespace selvaRex.Mobile.Lib.Views
{
    using Microsoft.Maui.Controls;

    public partial class PaymentOnlinePage : ContentPage
    {
        public PaymentOnlinePage()
        {
            InitializeComponent();
        }
    }
}
