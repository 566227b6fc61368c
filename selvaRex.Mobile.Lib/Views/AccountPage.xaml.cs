/*
 * Defines a MAUI content page whose constructor loads its XAML layout.
 */
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Views;

public partial class AccountPage : ContentPage {
	public AccountPage() {
    // Named XAML elements exist only after this call.
    InitializeComponent(); 
  }
}
