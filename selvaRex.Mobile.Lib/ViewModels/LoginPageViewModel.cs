/*
 * Drives the sign-in form that attaches an existing account to this device. OnInitialized resolves
 * the data form and the popup that the commands use, so it must run before them. Login commits and
 * validates the form and requires internet access. It then checks the credentials, rejects an
 * account already stored locally, subscribes, and adds the returned subscription to the session.
 * Every failure path sets Message. The finally block clears the loading indicator only when
 * Message is set, so a successful run leaves the indicator unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using Microsoft.Maui.Networking;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.Popup;
using System.Diagnostics;
using static System.Net.Mime.MediaTypeNames;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class LoginPageViewModel : AppViewModelBase
    {
        [ObservableProperty]
        private LoginModel model;

        [ObservableProperty]
        private bool iReadAndAccepted;

        private readonly IConnectivity connectivity;

        private SfDataForm dataForm;

        private SfPopup popup;

        /// <summary>
        /// Set on entry to Login and reset in its finally block; a second call made while one is
        /// pending returns at once.
        /// </summary>
        private bool inProcess = false;
        public LoginPageViewModel(IConnectivity connectivity)
        {
            Model = new LoginModel();

            this.connectivity = connectivity;
        }

        public override void OnInitialized()
        {
            dataForm = GetControleValue<SfDataForm>(nameof(dataForm));
            popup = GetControleValue<SfPopup>(nameof(popup));

            Title = AppResources.CreateNewAccount;
        }

        [RelayCommand]
        private async Task Login()
        {
            if (inProcess)
                return;

            inProcess = true;

            try
            {
                await SetLoadingIndicator(AppResources.Waiting);

                // Cleared at the start of each attempt so the check in the finally block reflects
                // only this run.
                Message = string.Empty;

                // Commit pushes the editor values into Model before Validate and GetRequest read
                // them.
                dataForm.Commit();

                if (dataForm.Validate())
                {
                    // Connectivity is checked only after the form is valid, so invalid input is
                    // reported even when offline.
                    if (connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Message = AppResources.InternetRequired;
                        return;
                    }

                    var checkResponse = await Services.Subscription.CheckLogin(Model.GetRequest());

                    // Two levels of result: Ok reports whether the call itself succeeded, and
                    // Result inside Value reports the outcome of the credential check.
                    if (checkResponse.Ok)
                    {
                        var response = checkResponse.Value;

                        if (checkResponse.Value.Result == SubscriptionCheckResponseResult.Ok)
                        {
                            // Value throws if SubId is missing, and the catch turns that into
                            // ErrorOccurred.
                            if (await Repositories.Subscriptions.SubscriptionsExistsAsync(response.SubId.Value))
                            {
                                Message = AppResources.AccountAlreadyExists;
                                return;
                            }

                            // The subscribe request carries the identifiers returned by the check
                            // plus the app's current language.
                            var response1 = await Services.Subscription.Subscribe(new SubscribeRequest(response.UserId.Value, response.SubId.Value, response.Profile, response.ConfidentialCode, LocalizationResourceManager.Instance.CurrentLanguage));

                            if (response1 == null)
                            {
                                Message = AppResources.ErrorOccurred;
                                return;
                            }

                            if (!response1.Ok)
                            {
                                Message = response1.Message;
                                return;
                            }

                            var reslt = response1.Value;
                            if (reslt != null && reslt.Ok)
                            {
                                // On success Message stays empty, so the finally block leaves the
                                // indicator as it is.
                                if (await Session.AddSubscriptionAsync(reslt.Subscription))
                                {
                                    return;
                                }

                                Message = reslt.Message;
                                return;
                            }

                            // Prefers the subscribe result's message and falls back to the outer
                            // response message when the result is null.
                            Message = reslt?.Message ?? response1.Message;
                            return;
                        }

                        Message = checkResponse.Value.Message;
                    }
                    else
                    {
                        Message = checkResponse.Message;
                    }
                }
                else
                {
                    // An invalid form sets no Message, so the indicator must be cleared here
                    // because the finally block won't do it.
                    await SetNoneIndicator();
                }
            }
            catch (Exception)
            {
                Message = AppResources.ErrorOccurred;

                Debugger.Break();
                return;
            }
            finally
            {
                if (!string.IsNullOrEmpty(Message))
                    await SetNoneIndicator();

                inProcess = false;
            }
        }

        [RelayCommand]
        private async Task ShowPrivacyPolicy()
        {
            await popup.ShowAsync();
        }

        [RelayCommand]
        private async Task CreateNewAccount()
        {
            await Shell.Current.ShowPage<NewAccountPage>();
        }

    }
}
