/*
 * Lists the current parent's children, numbered from 1, and lets a parent fetch an updated child
 * list when online. Load rebuilds the collection from the session, and Refresh stores the fetched
 * list in the subscriptions repository before calling Load again.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class ChildrenPageViewModel : AppViewModelBase
{
    private readonly IConnectivity connectivity;

    public ChildrenPageViewModel(IConnectivity connectivity)
    {
        Children = new ();
        this.connectivity = connectivity;
    }

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Childern);
        Load();
    }

    /// <summary>
    /// Assumes the subscription, its Parent and its Children are all non-null, and throws
    /// otherwise. The pre-increment numbers three children 1, 2 and 3.
    /// </summary>
    private void Load()
    {
        Children.Clear();
        var i = 0;
        foreach (var child in Session.CurrentSubscription!.Parent!.Children!)
        {
            Children.Add(new (child, ++i));
        }
    }
        
    public ObservableCollection<StudentUserWI> Children { get; init; }
    
    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            // Only a parent profile with internet access fetches, and any other case falls through
            // to the indicator reset in finally.
            if (Session.CurrentSubscription != null && connectivity.NetworkAccess == NetworkAccess.Internet && Session.CurrentSubscription.Profile == Profile.Parent)
            {
                await SetLoadingIndicator();
                
                var result = await Services.DataService.GetChildren(Session.CurrentSubscription.Id);                
                if (result?.Ok == true && result.Value != null)
                {
                    await Repositories.Subscriptions.Update(Session.CurrentSubscription.Id, result.Value);
                    Load();                
                }
            }       
        }
        catch (Exception ex)
        {
            // The exception message is shown only when a main page exists, and the finally block
            // resets the indicator either way.
            var page = Application.Current?.MainPage;
            if (page != null)
            {
                await page.DisplayAlert("Error", ex.Message, "OK");
            }
        }
        finally
        {
            await SetNoneIndicator();
        }
    }
}
