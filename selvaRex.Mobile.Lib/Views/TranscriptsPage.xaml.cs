/*
 * MAUI page whose constructor builds its XAML-declared layout.
 */
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;

namespace selvaRex.Mobile.Lib.Views;

public partial class TranscriptsPage : ContentPage
{
    public TranscriptsPage()
    {
        // Named XAML elements stay null until this call runs.
        InitializeComponent();
    }
}
