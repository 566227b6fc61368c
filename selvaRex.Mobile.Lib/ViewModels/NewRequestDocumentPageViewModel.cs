/*
 * A form for requesting a school document: it loads the available document types and the
 * subscription's children, checks the choices when the send command runs, then builds an outbox
 * message whose body is turned into HTML. The message goes to the server through
 * SchoolQueueService. Only when the server reports success is it stored locally, a toast shown,
 * the page closed and a data change raised for the outbox.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;
using Nexsoft.Mobile.Framework.Extensions;
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Maui.Alerts;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class NewRequestDocumentPageViewModel : AppViewModelBase
    {
        private readonly SchoolQueueService service;


        [ObservableProperty] bool selectedChildHasError;
        [ObservableProperty] MessageDocumentRequestType? selectedDocument;
        [ObservableProperty] bool selectedDocumentHasError;
        [ObservableProperty] IEnumerable<MessageDocumentRequestType> documents;

        [ObservableProperty] ObservableCollection<StudentUser> children;
        [ObservableProperty] StudentUser? selectedChild;
        [ObservableProperty] string body;
        [ObservableProperty] int copies = 1;


        public NewRequestDocumentPageViewModel(SchoolQueueService service)
        {
            Title = AppResources.DocumentRequest;
            this.service = service;
        }
        public override async Task OnInitializedAsync()
        {
            Documents = await Repositories.Messages.GetDocumentRequestTypes();

            // The list starts with StudentUser.Empty, so the picker always has a first entry even
            // when there is no subscription; SendMessage treats a child whose Id is Guid.Empty as
            // no choice.
            ObservableCollection<StudentUser> list = [StudentUser.Empty];
            if (Session.CurrentSubscription != null)
            {
               list.AddRange(Session.CurrentSubscription?.GetChildren());

            }
            Children = list;
        }
        [RelayCommand]
        async Task SendMessage()
        {
            SelectedDocumentHasError = SelectedDocument == null;


            // With no document chosen, both fields are flagged; a document that does not require a
            // student clears the child error even when no child is picked.
            if (SelectedDocument == null)
                SelectedChildHasError = true;
            else if (SelectedDocument.StudentRequired)
                SelectedChildHasError = SelectedChild == null || SelectedChild.Id == Guid.Empty;
            else SelectedChildHasError = false;

            // Validation stops here, before the keyboard is hidden or any network call is made.
            if (SelectedDocumentHasError || SelectedChildHasError)
                return;

            await HideKeyboardAsync();

            var recipients = await Repositories.Messages.GetRecipients(Session.CurrentSubscription.Id, true, MessageCategory.CertificateRequest);



            var message = new MessageOutbox
            {
                Type = MessageCategory.CertificateRequest,
                Status= 0,
                To = recipients,
                Id = Guid.NewGuid(),

                Date = DateTime.Now,
                Priority = MessagePriority.Normal,
                Subject = "Demande " + SelectedDocument.Label.French,
                Body = formatBody(Body),

                DocumentRequest = new MessageDocumentRequest
                {
                    Copies = Copies,
                    Status = 0,
                    Student = SelectedChild == null ? null : (int)SelectedChild.Matricule,
                    StudentName = SelectedChild?.FullName ?? string.Empty,
                    Type = SelectedDocument.Code,
                }

            };
            try
            {
                // Success needs both Ok and Value to be true; any other response, including a null
                // one, shows the failure toast.
                var response = service.PostMessage(message);
                if (response is { Ok: true, Value: true })
                {
                    // The local copy is written only after the server accepts the message, and the
                    // change notification is keyed by the new message Id.
                    await Repositories.Messages.AddMessage(Session.CurrentSubscription.Id, message, false);
                    await Toast.Make($"Message envoyé", ToastDuration.Long, 14).Show();
                    await NavigateBack();
                    Session.MakeDataChanged(Models.MessageType.Outbox, message.Id.ToString());
                }
                else
                    await Toast.Make($"Message non envoyé", ToastDuration.Long, 14).Show();
            }
            catch (Exception ex)
            {
                // Every exception from posting or saving is reported as a connection problem.
                await Toast.Make($"Message non envoyé, Vérifiez votre connection internet!", ToastDuration.Long, 14).Show();
            }

           
        }
        /// <summary>
        /// User text is HTML-encoded first so it cannot add markup, then each line ending becomes a
        /// break, with CRLF replaced before lone CR or LF so it yields one break; "a&lt;b\r\nc"
        /// gives "&lt;p&gt;a&amp;lt;b&lt;br/&gt;c&lt;/p&gt;" and null gives "&lt;p&gt;&lt;/p&gt;".
        /// </summary>
        private string formatBody(string? body)
        {
            if(body != null)
                return "<p>" + WebUtility.HtmlEncode(body).Replace("\r\n","<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>") + "</p>";
            else
                return "<p></p>";
        }
    }
}
