/*
 * Shared base for the app's page view models. It holds the Session, Services and Repositories, a
 * list of text inputs for keyboard control, and shell commands to go back, toggle the flyout and
 * open the main page. Private fields of the bound page can also be read or set by name.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.LifecycleEvents;
using Nexsoft.Mobile.Framework.MVVM;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class AppViewModelBase : ViewModelBase
{
    /// <summary>
    /// Filled only through AddInputs; registration order matters because ShowKeyboardAsync uses the
    /// first input.
    /// </summary>
    private readonly List<Microsoft.Maui.ITextInput> Inputs = [];

    public AppViewModelBase()
    {
        Inputs = [];
    }

    protected Session Session { get; set; }
    protected ServicesFactory Services { get; set; }
    protected RepositoriesFactory Repositories { get; set; }
    public void AddInputs(Microsoft.Maui.ITextInput input)
    {
        this.Inputs.Add(input);
    }
    /// <summary>
    /// A null or empty array is ignored.
    /// </summary>
    public void AddInputs(params Microsoft.Maui.ITextInput[] inputs)
    {
        if (inputs != null && inputs.Length!=0)
        {
            this.Inputs.AddRange(inputs);
        }
    }
    /// <summary>
    /// Only inputs that show a soft keyboard are hidden, one after another in registration order.
    /// </summary>
    public async Task HideKeyboardAsync(CancellationToken cancellationToken = default)
    {
        foreach (var input in this.Inputs)
        {
            if (input.IsSoftKeyboardShowing())
            {
                await input.HideKeyboardAsync(cancellationToken);
            }
        }
    }
    /// <summary>
    /// Only the first registered input receives the keyboard; with none registered nothing happens.
    /// </summary>
    public async Task ShowKeyboardAsync(CancellationToken cancellationToken = default)
    {
        if (this.Inputs.Count>0)
        {
            await this.Inputs[0].ShowKeyboardAsync(cancellationToken);
        }
    }

    [RelayCommand]
    protected async Task NavigateBack()
    {
        // Pops one page from the current shell navigation stack.
        await Shell.Current.Navigation.PopAsync();
    }
    [RelayCommand]
    protected void ShowHideFlyout()
    {
        /* bug onthe syncfusion control
         * repete l'ecran lorsqu'on ferme la flyout avec un visualelement qui a une couleur 
         * ceci fix le bug
         */
        Shell.Current.CurrentPage.Layout(new Microsoft.Maui.Graphics.Rect(0, 0, Shell.Current.CurrentPage.Width+1, Shell.Current.CurrentPage.Height+1));
        // Each call flips the flyout between open and closed.
        Shell.Current.FlyoutIsPresented=!Shell.Current.FlyoutIsPresented;
    }
    [RelayCommand]
    protected async Task GoMainMenu()
    {
        await Shell.Current.ShowPage<MainPage>(false);
    }
    /// <summary>
    /// fieldName names a private field of Page, and T must match that field's type.
    /// </summary>
    protected T GetControleValue<T>(string fieldName)
    {
        return this.Page.GetPrivateFieldValue<T>(fieldName);
    }
    protected void SetControleValue<T>(string fieldName, T controle)
    {
        this.Page.SetPrivateFieldValue<T>(fieldName, controle);
    }
}
