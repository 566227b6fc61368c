/*
 * Shows one sent message, looked up by a GUID page parameter, and derives per-category display
 * state from it. OnInitializedAsync sets the title and then calls Load, and the Refresh command
 * runs the same Load again. Load drives the page's loading, error and no-connection indicators.
 * From the message type it sets the visibility flags, a status text, a summary and a comment.
 * DownloadFile opens an attachment that is already stored on the device in a viewer page, or shows
 * a toast when it cannot.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Views;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class ShowOutboxMessagePageViewModel : AppViewModelBase
    {
        [ObservableProperty] bool isRergistrationVisible;
        [ObservableProperty] bool isAppointmentVisible;
        [ObservableProperty] bool isRequestDocumentVisible;
        [ObservableProperty] MessageOutboxModel model;

        [ObservableProperty] string status;
        [ObservableProperty] string summary;
        [ObservableProperty] string comment;

        [ObservableProperty]
        bool hasAttachments;
        [ObservableProperty]
        bool hasContent;

        /// <summary>
        /// The loading indicator is set first and cleared to "none" on success. If the parameter is
        /// not a valid GUID, the earlier property values are kept and the indicator is still
        /// cleared. An InternetConnectionException shows the no-connection indicators, and any
        /// other exception shows the generic error indicator.
        /// </summary>
        private async Task Load()
        {
            try
            {
                await SetLoadingIndicator();

                if (Guid.TryParse(Param.ToString(), out var id))
                {
                    Model = await Repositories.Messages.GetOutbox(id);

                    if (Model is not null)
                    {
                        // At most one of the three flags is true. Any other category leaves all
                        // three false.
                        IsRergistrationVisible =
                            Model.Type == MessageCategory.Reregistration;

                        IsAppointmentVisible =
                            Model.Type == MessageCategory.Appointment;

                        IsRequestDocumentVisible =
                            Model.Type == MessageCategory.CertificateRequest;

                        // The same Status value is turned into text by a different helper for each
                        // category. Any other category gets an empty string.
                        Status = Model.Type switch
                        {
                            MessageCategory.Reregistration => Model.Status.GetReregistrationStatus(),
                            MessageCategory.Appointment => Model.Status.GetAppointmentStatus(),
                            MessageCategory.CertificateRequest => Model.Status.GetDocumentRequestStatus(),
                            _ => string.Empty
                        };

                        // An appointment summary appears only when Appointment.Status is 1. For a
                        // certificate request, the label comes from an extra repository lookup,
                        // awaited inside the switch. For example, 2 copies for a named student
                        // gives "2 <label> pour <student>".
                        Summary = Model.Type switch
                        {
                            MessageCategory.Appointment => Model.Appointment?.Status == 1
                            ? $"Rendez-vous confirmé le {Model.Appointment.Date:dddd dd/MM/yyyy HH:mm} à {Model.Appointment?.Location}"
                            : string.Empty,

                            MessageCategory.CertificateRequest =>
                            $"{Model.DocumentRequest?.Copies} {(await Repositories.Messages.GetDocumentRequestType(Model.DocumentRequest?.Type)).Label}"
                            + (string.IsNullOrEmpty(Model.DocumentRequest?.StudentName) ? string.Empty : " pour " + Model.DocumentRequest?.StudentName),

                            _ => string.Empty
                        };

                        // The comment can be null when the message has no nested appointment or
                        // document request.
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
                        // The early return skips SetNoneIndicator, so the error indicator stays
                        // visible.
                        await SetErrorIndicator("Élément actuellement indisponible");
                        return;
                    }
                }

                await SetNoneIndicator();
            }
            catch (InternetConnectionException)
            {
                await SetInternetNotAvailableIndicators();
            }
            catch
            {
                await SetErrorOccuredIndicator();
            }

        }

        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Messages);

            await Load();
        }

        [RelayCommand]
        public async Task DownloadFile(MessageAttachmentInfo doc)
        {
            // The attachment path is checked in storage before the viewer page is created. A
            // missing file shows a "not found" toast, and a failure while opening the viewer shows
            // the generic error toast.
            if (await StorageService.FileExists(doc.Path))
            {
                try
                {
                    FileViewerPage page = new FileViewerPage(doc.Path, doc.Name, doc.ContentType);
                    await Shell.Current.Navigation.PushAsync(page);                   
                }
                catch
                {
                    await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long).Show();
                }
            }
            else
            {
                await Toast.Make("Le fichier demandé est introuvale sur votre appareil", ToastDuration.Long).Show();
            }
        }

        [RelayCommand]
        private async Task ShareDocument()
        {
        }

        /// <summary>
        /// Refresh repeats the whole Load sequence, including its indicator handling.
        /// </summary>
        [RelayCommand]
        private Task Refresh() => Load();
    }
}
