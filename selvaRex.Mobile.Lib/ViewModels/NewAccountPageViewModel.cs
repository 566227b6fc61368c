/*
 * Runs a four-step account-creation wizard. The user picks a parent or student profile, then
 * enters an email or Massar code, which is validated locally and then checked by the subscription
 * service. Last, the user types a confidential code, which is compared with the code returned by
 * that check before subscribing. Step drives every visibility flag, NextStep and PreviousStep move
 * it, and Finished reads the response that NextStep stored for the current profile. So a
 * successful NextStep must come before Finished, and OnInitializedAsync must run before either of
 * them focuses ConfidentialCodeStepper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.Views;
using FluentValidation;
using FluentValidation.Validators;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class NewAccountPageViewModel : AppViewModelBase
{
    public NewAccountPageViewModel()
    {
        Title = AppResources.CreateNewAccount;
        // Both validators are built once here and reused on every NextStep call.
        emailValidator = new EmailValidator();
        massarCodeValidator = new MassarCodeValidator();
    }

    public override Task OnInitializedAsync()
    {
        // Looks up the confidential-code entry control by this key so NextStep and Finished can
        // move focus to it. The field stays null until this runs.
        ConfidentialCodeStepper = GetControleValue<EntryStepper>("ConfidetialCode");

        return base.OnInitializedAsync();
    }

    /// <summary>
    /// These comparisons rely on the numeric order of Steps (1 to 4). Previous is hidden only on
    /// SelectProfile, Next is shown on every step before ConfidentialCode, and Finish only on
    /// ConfidentialCode.
    /// </summary>
    public bool PreviousButtonVisible => Step > Steps.SelectProfile;
    public bool NextButtonVisible => Step < Steps.ConfidentialCode;
    public bool FinishButtonVisible => Step == Steps.ConfidentialCode;
    
    public bool SelectProfileVisible => Step == Steps.SelectProfile;
    public bool ParentEmailVisible => Step == Steps.ParentEmail;
    public bool StudentMassarVisible => Step == Steps.StudentMassarCode;

    /// <summary>
    /// Both checkbox properties read and write the single Profile field, so they are always
    /// opposite. Setting ParentChecked to false selects Student, and setting StudentChecked to
    /// false selects Parent.
    /// </summary>
    public bool ParentChecked { get => Profile == Profile.Parent; set => Profile = value ? Profile.Parent : Profile.Student; }
    public bool StudentChecked { get => Profile == Profile.Student; set => Profile = value ? Profile.Student : Profile.Parent; }

    [RelayCommand]
    private async Task Finished(string code)
    {
        // FinishLoading stays true for the whole attempt and is reset at the end of the method on
        // every path, since service and storage failures are caught inside.
        FinishLoading = true;

        if (Profile == Profile.Parent)
        {
            // The typed code is compared with the confidential code stored by NextStep, so the
            // subscription service is called only on a local match.
            if (code == parentResponse.ConfidentialCode)
            {
                await SetLoadingIndicator("Inscription en cours...");

                try
                {
                    // UserId and SubId come from the parent check response. The request also
                    // carries the fixed value 2, the typed code and the current UI language.
                    var response = await Services.Subscription.Subscribe(new SubscribeRequest(parentResponse.UserId.Value, parentResponse.SubId.Value, 2, code, LocalizationResourceManager.Instance.CurrentLanguage));

                    // Failure is checked in three layers: no response at all, a response whose Ok
                    // is false (its message is shown), then an inner item whose Ok is false.
                    if (response is null)
                    {
                        await SetErrorIndicator(AppResources.ErrorOccurred);
                    }
                    else if (!response.Ok)
                    {
                        await SetErrorIndicator(response.Message);
                    }
                    else
                    {
                        var subscItem = response.Value;

                        if (subscItem.Ok)
                        {
                            // The subscription is stored in the session first, and the app opens
                            // MainPage only if that store reports success.
                            if (await Session.AddSubscriptionAsync(subscItem.Subscription))
                            {
                                await Shell.Current.ShowPage<MainPage>(true);
                            }
                            else
                            {
                                await SetErrorIndicator(AppResources.ErrorOccurred);
                            }
                        }
                        else
                        {
                            await SetErrorIndicator(subscItem.Message);
                        }
                    }
                }
                catch (Exception)
                {
                    await SetErrorIndicator(AppResources.ErrorOccurred);
                }
            }
            else
            {
                await SetErrorIndicator("Code confidentiel incorrecte! ");
                // On a wrong code the error is shown and focus goes back to the code entry so it
                // can be typed again, and the step stays ConfidentialCode.
                ConfidentialCodeStepper.Focus();
            }
        }
        else
        {
            // The student branch mirrors the parent one but uses studentResponse from the Massar
            // code check.
            if (code == studentResponse.ConfidentialCode)
            {
                await SetLoadingIndicator("Inscription en cours...");
                try
                {
                    var response = await Services.Subscription.Subscribe(new SubscribeRequest(studentResponse.UserId.Value, studentResponse.SubId.Value, 2, code, LocalizationResourceManager.Instance.CurrentLanguage));

                    if (response is null)
                    {
                        await SetErrorIndicator("Une erreur est survenue!");
                    }
                    else if (!response.Ok)
                    {
                        await SetErrorIndicator(response.Message);
                    }
                    else
                    {
                        var subscItem = response.Value;

                        if (subscItem.Ok)
                        {
                            if (await Session.AddSubscriptionAsync(subscItem.Subscription))
                            {
                                await Shell.Current.ShowPage<MainPage>(true);
                            }
                            else
                            {
                                await SetErrorIndicator("Une erreur est survenue!");
                            }
                        }
                        else
                        {
                            await SetErrorIndicator(subscItem.Message);
                        }
                    }
                }
                catch (Exception)
                {
                    await SetErrorIndicator("Une erreur est survenue!");
                }
            }
            else
            {
                await SetErrorIndicator("Code confidentiel incorrecte! ");
                ConfidentialCodeStepper.Focus();
            }
        }

        FinishLoading = false;
    }

    [RelayCommand]
    private async Task NextStep()
    {
        try
        {
            switch (Step)
            {
                case Steps.SelectProfile:
                    // Leaving SelectProfile goes to the entry step that matches the chosen
                    // profile, for example Parent goes to ParentEmail.
                    Step = Profile == Profile.Parent ? Steps.ParentEmail : Steps.StudentMassarCode;
                    break;
                case Steps.ParentEmail:
                    var result = emailValidator.Validate(Email);

                    // Both the error flag and the message are set on every attempt, so a valid
                    // email clears an error left from a previous attempt.
                    EmailHasError = !result.IsValid;
                    EmailMessageError = result.IsValid ? null : result.Errors.First().ErrorMessage;

                    if (result.IsValid)
                    {
                        await SetLoadingIndicator(AppResources.Checking);

                        // The service is contacted only after local validation passes. An invalid
                        // email leaves Step unchanged, and the error shows through the properties
                        // above.
                        var response = await Services.Subscription.CheckParentLogin(new ParentLogin(Email, LocalizationResourceManager.Instance.CurrentLanguage));

                        if (response.Ok)
                        {
                            if (response.Value.Result == SubscriptionCheckResponseResult.Ok)
                            {
                                // A subscription id already present in the local repository is
                                // refused, so the same account cannot be added twice.
                                var subExits = await Repositories.Subscriptions.SubscriptionsExistsAsync(response.Value.SubId.Value);

                                if (subExits)
                                {
                                    await SetErrorIndicator("Ce compte existe déjà!");
                                    return;
                                }

                                // This stored response is what Finished later compares the typed
                                // code against and reads the ids from.
                                parentResponse = response.Value;

                                SetNoneIndicator();
                                Step = Steps.ConfidentialCode;
                                ConfidentialCodeStepper.Focus();
                                return;
                            }
                            else
                            {
                                await SetErrorIndicator(response.Value.Message);
                                return;
                            }
                        }
                        else
                        {
                            await SetErrorIndicator(response.Message);
                            return;
                        }                        
                    }
                    break;
                case Steps.StudentMassarCode:
                    // The Massar branch follows the same sequence as the email branch: validate
                    // locally, check remotely, reject a known subscription, store the response,
                    // then move to ConfidentialCode.
                    var resultMassar = massarCodeValidator.Validate(MassarCode);

                    MassarCodeHasError = !resultMassar.IsValid;
                    MassarCodeMessageError = resultMassar.IsValid ? null : resultMassar.Errors.First().ErrorMessage;

                    if (resultMassar.IsValid)
                    {
                        await SetLoadingIndicator(AppResources.Checking);

                        var response = await Services.Subscription.CheckStudentLogin(new StudentLogin(MassarCode, LocalizationResourceManager.Instance.CurrentLanguage));

                        if (response.Ok)
                        {
                            if (response.Value.Result == SubscriptionCheckResponseResult.Ok)
                            {
                                var subExits = await Repositories.Subscriptions.SubscriptionsExistsAsync(response.Value.SubId.Value);

                                if (subExits)
                                {
                                    await SetErrorIndicator("Ce compte existe déjà!");
                                    return;
                                }

                                studentResponse = response.Value;

                                await SetNoneIndicator();
                                Step = Steps.ConfidentialCode;
                                ConfidentialCodeStepper.Focus();
                                return;
                            }
                            else
                            {
                                await SetErrorIndicator(response.Value.Message);
                                return;
                            }
                        }
                        else
                        {
                            await SetErrorIndicator(response.Message);
                        }
                    }
                    break;
            }
        }
        catch (Exception)
        {
            // Any exception from validation, the service or the repository ends here. The generic
            // error is shown and the current step is kept.
            Debugger.Break();

            await SetErrorIndicator(AppResources.ErrorOccurred);
        }
    }

    [RelayCommand]
    private async Task PreviousStep()
    {
        // ConfidentialCode returns to the entry step for the current profile. Both entry steps
        // return to SelectProfile, and on SelectProfile nothing changes. Stored check responses
        // are kept.
        switch (Step)
        {
            case Steps.ParentEmail:
            case Steps.StudentMassarCode:
                Step = Steps.SelectProfile;
                break;
            case Steps.ConfidentialCode:
                Step = Profile == Profile.Parent ? Steps.ParentEmail : Steps.StudentMassarCode;
                break;
        }
    }

    /// <summary>
    /// The validators check plain strings rather than a model, so Email and MassarCode are passed
    /// to them directly.
    /// </summary>
    private EmailValidator emailValidator;
    private MassarCodeValidator massarCodeValidator;

    [ObservableProperty]
    private bool finishLoading;

    [ObservableProperty]
    private string email;
    [ObservableProperty]
    private bool emailHasError;
    [ObservableProperty]
    private string emailMessageError;

    [ObservableProperty]
    private string massarCode;
    [ObservableProperty]
    private bool massarCodeHasError;
    [ObservableProperty]
    private string massarCodeMessageError;

    /// <summary>
    /// Every visibility property is computed from Step, so each one is notified here whenever Step
    /// changes. A new flag based on Step needs its own attribute line.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviousButtonVisible))]
    [NotifyPropertyChangedFor(nameof(SelectProfileVisible))]
    [NotifyPropertyChangedFor(nameof(ParentEmailVisible))]
    [NotifyPropertyChangedFor(nameof(StudentMassarVisible))]
    [NotifyPropertyChangedFor(nameof(NextButtonVisible))]
    [NotifyPropertyChangedFor(nameof(FinishButtonVisible))]
    private Steps step = Steps.SelectProfile;

    /// <summary>
    /// ParentChecked and StudentChecked are computed from Profile, so both are notified when it
    /// changes. The default is Parent.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ParentChecked))]
    [NotifyPropertyChangedFor(nameof(StudentChecked))]
    private Profile profile = Profile.Parent;

    private EntryStepper ConfidentialCodeStepper;

    /// <summary>
    /// These hold the last successful check for each profile. Finished dereferences the one for the
    /// current profile, so it must have been set by NextStep first.
    /// </summary>
    private selvaRex.Mobile.Lib.Models.CheckEmailResponseArgs parentResponse;
    private selvaRex.Mobile.Lib.Models.CheckMassarCodeResponseArgs studentResponse;

    /// <summary>
    /// The explicit values give the ordering that the visibility comparisons depend on.
    /// </summary>
    public enum Steps
    {
        SelectProfile = 1,
        ParentEmail = 2,
        StudentMassarCode = 3,
        ConfidentialCode = 4
    }
}

/// <summary>
/// Because of Cascade(Stop), empty or whitespace input yields only "Email requis!". A non-empty
/// value then gets the AspNetCoreCompatible check, which needs exactly one @ that is neither the
/// first nor the last character: "a@b" passes, while "ab@" and "a@b@c" fail.
/// </summary>
public class EmailValidator : AbstractValidator<string>
{
    public EmailValidator()
    {
        RuleFor(e => e)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage("Email requis!")
            .EmailAddress(EmailValidationMode.AspNetCoreCompatible)
            .WithMessage("Email incorrecte");
    }
}

/// <summary>
/// The only rule is NotEmpty, so null, empty or whitespace-only input fails, and any other text is
/// accepted locally and left to the service check.
/// </summary>
public class MassarCodeValidator : AbstractValidator<string>
{
    public MassarCodeValidator()
    {
        RuleFor(e => e)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .WithMessage("Code Massar requis!");
    }
}
