/*
 * Page whose expander collapse handler cancels every collapse request it receives.
 */
using CommunityToolkit.Maui.Views;
using selvaRex.Mobile.Lib.ViewModels;
using Syncfusion.Maui.Expander;

namespace selvaRex.Mobile.Lib.Views;

public partial class SchoolbagPage : ContentPage
{
    public SchoolbagPage()
    {
        InitializeComponent();
    }

    void SfExpander_Collapsing(object sender, ExpandingAndCollapsingEventArgs e)
    {
        // Setting Cancel stops the collapse, so the section stays expanded.
        e.Cancel = true;
    }
}
