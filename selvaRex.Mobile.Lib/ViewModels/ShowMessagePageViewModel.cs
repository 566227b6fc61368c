/*
 * Shows one inbox message and derives from its category what the page binds to: which section is
 * visible, a status label, a summary line and a comment. The message is found by the Id property
 * when it has a value, otherwise by parsing the page parameter as a Guid. Either lookup then
 * refreshes the subscription's unread message count. Initialization sets the title and loads,
 * Refresh reloads, and DownloadFile opens an attachment already stored on the device in a
 * FileViewerPage.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using Nexsoft.Mobile.Framework.Exceptions;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;
using System.Diagnostics.CodeAnalysis;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class ShowMessagePageViewModel : AppViewModelBase
    {
        public ShowMessagePageViewModel()
        {
            Title = AppResources.Message;
        }

        [ObservableProperty]
        private bool isRergistrationVisible;

        [ObservableProperty]
        private bool isAppointmentVisible;

        [ObservableProperty]
        private bool isRequestDocumentVisible;

        [ObservableProperty]
        private bool hasAttachments;

        [ObservableProperty]
        private bool hasContent;

        [ObservableProperty]
        private MessageInboxModel model;

        [ObservableProperty]
        private string status;

        [ObservableProperty]
        private string summary;

        [ObservableProperty]
        private string comment;

        [RelayCommand]
        private async Task ShareDocument()
        {
        }

        /// <summary>
        /// Checked before the page parameter, and when set the lookup is scoped to the current
        /// subscription's id.
        /// </summary>
        private Guid? Id { get; set; }

        private async Task Load()
        {
            try
            {
                await SetLoadingIndicator();
                if (Id.HasValue)
                {
                    Model = await Repositories.Messages.GetInboxModel(Session.CurrentSubscription.Id, Id.Value);
                    Session.CurrentSubscription.UpdateUnread(FeatureEnum.Messages, await Repositories.Messages.UnreadCount(Session.CurrentSubscription.Id));
                }
                else if (Guid.TryParse(Param.ToString(), out Guid id))
                {
                    // This overload takes only the message id, but the unread count is still read
                    // for the current subscription; a null subscription throws here and ends in
                    // the generic catch.
                    Model = await Repositories.Messages.GetInboxModel(id);
                    Session.CurrentSubscription.UpdateUnread(FeatureEnum.Messages, await Repositories.Messages.UnreadCount(Session.CurrentSubscription.Id));
                }
                // Model is only assigned inside the branches, so when neither runs, for example a
                // Refresh with an unparseable parameter, the previous model is kept.
                if (Model != null)
                {
                    IsRergistrationVisible = Model.Type == MessageCategory.Reregistration;
                    IsAppointmentVisible = Model.Type == MessageCategory.Appointment;
                    IsRequestDocumentVisible = Model.Type == MessageCategory.CertificateRequest;
                    // Each category maps Model.Status through its own extension method; other
                    // categories get an empty status.
                    Status = Model.Type switch
                    {
                        MessageCategory.Reregistration => Model.Status.GetReregistrationStatus(),
                        MessageCategory.Appointment => Model.Status.GetAppointmentStatus(),
                        MessageCategory.CertificateRequest => Model.Status.GetDocumentRequestStatus(),
                        _ => string.Empty
                    };

                    // An appointment summary appears only when Appointment.Status is 1, formatted
                    // as day name, dd/MM/yyyy and HH:mm. A request reads as the copy count, the
                    // looked-up type label and the student name if one is given. That label lookup
                    // is awaited, so a failure lands in the catch blocks.
                    Summary = Model.Type switch
                    {
                        MessageCategory.Appointment => Model.Appointment?.Status == 1 ? $"Rendez-vous confirmé le {Model.Appointment.Date:dddd dd/MM/yyyy HH:mm} à {Model.Appointment?.Location}" : string.Empty,
                        MessageCategory.CertificateRequest => $"{Model.DocumentRequest?.Copies} {(await Repositories.Messages.GetDocumentRequestType(Model.DocumentRequest?.Type)).Label}" + (string.IsNullOrEmpty(Model.DocumentRequest?.StudentName) ? string.Empty : " pour " + Model.DocumentRequest?.StudentName),
                        _ => string.Empty
                    };

                    // Other categories get an empty string, while a missing appointment or request
                    // yields null.
                    Comment = Model.Type switch
                    {
                        MessageCategory.Appointment => Model.Appointment?.Comment,
                        MessageCategory.CertificateRequest => Model.DocumentRequest?.Comment,
                        _ => string.Empty
                    };
                    HasAttachments = Model.HasAttachments;
                    HasContent = !string.IsNullOrEmpty(Model.Body);
                }
                else
                {
                    // Returns early so SetNoneIndicator does not overwrite the error indicator.
                    await SetErrorIndicator("Élément actuellement indisponible");
                    return;
                }
                await SetNoneIndicator();
            }
            catch (InternetConnectionException)
            {
                await SetInternetNotAvailableIndicators();
            }
            catch (Exception)
            {
                // Any failure other than a lost connection shows the generic error indicator.
                await SetErrorOccuredIndicator();
            }
        }

        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Messages);
            await Load();
        }

        [RelayCommand]
        private async Task Refresh()
        {
            await Load();
        }

        [RelayCommand]
        public async Task DownloadFile(MessageAttachmentInfo doc)
        {
            // Only files already at doc.Path are opened; nothing is downloaded here, and a missing
            // file only shows a toast.
            if (await StorageService.FileExists(doc.Path))
            {
                try
                {
                    // Failures while building or pushing the viewer page are reported with a toast
                    // instead of escaping the command.
                    FileViewerPage fileViewerPage = new FileViewerPage(doc.Path, doc.Name, doc.ContentType);
                    await Shell.Current.Navigation.PushAsync(fileViewerPage);
                }
                catch (Exception)
                {
                    await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long).Show();
                }
            }
            else
            {
                await Toast.Make("Le fichier demandé est introuvale sur votre appareil", ToastDuration.Long).Show();
            }
        }
    }
}
