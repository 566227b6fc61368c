/*
 * Shows the current subscription's profile as a name, an Arabic name, a picture, a content type
 * and a list of labeled info rows. OnInitializedAsync subscribes to session status changes and
 * fills the fields once, and OnUnloaded removes that handler, so the two calls belong together.
 * StatusChanged rebuilds everything from the subscription's parent or student, or resets the
 * fields when there is no subscription. The Refresh command fetches the user again when online,
 * stores the result, calls Session.LogIn with the same id and then rebuilds the display.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using Humanizer;
using Microsoft.Maui.Graphics.Platform;
using Nexsoft.Mobile.Framework.Extensions;
using Syncfusion.Maui.Core;
using Environment = System.Environment;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class AccountPageViewModel : AppViewModelBase
{
    /// <summary>
    /// Used only by Refresh, to skip the network call when there is no internet access.
    /// </summary>
    private readonly Microsoft.Maui.Networking.IConnectivity connectivity;

    public AccountPageViewModel(Microsoft.Maui.Networking.IConnectivity connectivity)
    {
        // Created once; later rebuilds clear and refill this same instance.
        InfoData = [];
        this.connectivity = connectivity;
    }

    [ObservableProperty] string name;
    [ObservableProperty] string arabicName;
    [ObservableProperty] ImageSource picture;
    [ObservableProperty] ContentType contentType;

    public ParentUser Model => Session.CurrentSubscription.Parent;
    public ObservableCollection<ExtraData> InfoData { get; init; }

    public override async Task OnInitializedAsync()
    {
        // Null-conditional, so Title becomes null when there is no subscription.
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Profile);
        // The session holds this handler until OnUnloaded removes it.
        Session.StatusChanged += StatusChanged;

        // Fills the fields right away; StatusChanged ignores its bool argument.
        StatusChanged(true);
    }

    protected override void OnUnloaded()
    {
        Session.StatusChanged -= StatusChanged;
    }

    private void StatusChanged(bool status)
    {
        // Cleared first so repeated calls never duplicate rows.
        InfoData.Clear();
        if (Session.CurrentSubscription != null)
        {
            if (Session.CurrentSubscription.Profile == Models.Profile.Parent)
            {
                var parent = Session.CurrentSubscription.Parent;

                Name = parent.FullName;
                ArabicName = parent.ArabicFullName;
                Picture = parent.Picture;
                ContentType = parent.ContentType;

                if (parent.ExtraData is not null)
                    InfoData.AddRange(parent.ExtraData);
            }
            else
            {
                var student = Session.CurrentSubscription.Student;

                Name = student.FullName;
                ArabicName = student.ArabicFullName;
                Picture = student.Picture;
                ContentType = student.ContentType;

                // Built-in student rows take ids -5 to -1 and come before the student's own
                // ExtraData; a null BirthDate gives a null value.
                this.InfoData.Add(new ExtraData(-5, new Language(), Language.Resources("BirthDate"), student.BirthDate?.ToString("dd/MM/yyyy")));
                
                // The Matricule and Niveau rows depend on client settings, so ids -4 and -1 can be
                // missing.
                if (CltSettings.ShowStudentMatricule)
                    this.InfoData.Add(new ExtraData(-4, new Language(), Language.Resources("Matricule"), student.Matricule.ToString()));
                this.InfoData.Add(new ExtraData(-3, new Language(), Language.Resources("MassarCode"), student.MassarCode));
                this.InfoData.Add(new ExtraData(-2, new Language(), Language.Resources("Class"), student.Classe));
                if (CltSettings.ShowStudentNiveau)
                    this.InfoData.Add(new ExtraData(-1, new Language(), Language.Resources("Niveau"), student.Niveau.Label));

                if (student.ExtraData is not null)
                    InfoData.AddRange(student.ExtraData);
            }
        }
        else
        {
            Name = default;
            ArabicName = default;
            Picture = default;
            // The text and picture fields are cleared, but ContentType is set to Group.
            ContentType = ContentType.Group;
        }
    }

    [RelayCommand]
    private async Task Refresh()
    {
        try
        {
            // With no subscription or no internet nothing is fetched, yet the finally block still
            // runs.
            if (Session.CurrentSubscription is not null && connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                await this.SetLoadingIndicator();

                if (Session.CurrentSubscription.Profile == Models.Profile.Parent)
                {
                    var response = await Services.DataService.GetParentUser(Session.CurrentSubscription.Id);
                    // Only a non-null, Ok response with a value changes anything; otherwise the
                    // display stays as it was.
                    if (response is not null && response.Ok && response.Value is not null)
                    {
                        await Repositories.Subscriptions.Update(Session.CurrentSubscription.Id, response.Value);
                        // The stored subscription is updated first, so the session reloads the new
                        // data and StatusChanged then reads it.
                        await Session.LogIn(Session.CurrentSubscription.Id, false);
                        StatusChanged(true);
                    }
                }
                else
                {
                    var response = await Services.DataService.GetStudentUser(Session.CurrentSubscription.Id);
                    if (response is not null && response.Ok && response.Value is not null)
                    {
                        await Repositories.Subscriptions.Update(Session.CurrentSubscription.Id, response.Value);
                        await Session.LogIn(Session.CurrentSubscription.Id, false);
                        StatusChanged(true);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Runs on every path, including after a swallowed exception, so the indicator never
            // stays on.
            await this.SetNoneIndicator();
        }
    }
}
