/*
 * Builds and sends a new outgoing message from a page form. OnInitializedAsync loads the
 * selectable recipients for the current subscription, and SendMessage reads from that list, so
 * initialization must run before sending. The three pick commands add files to the shared
 * Attachments collection, which is handed to the outgoing message as it stands. On a successful
 * send, the message is also stored through the repository, the page navigates back, and the
 * session is told that outbox data changed.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class NewMessagePageViewModel : AppViewModelBase
{
    /// <summary>
    /// An ObservableCollection, so attachments added by the pick commands appear in bound views
    /// without manual refresh.
    /// </summary>
    public ObservableCollection<MessageAttachment> Attachments { get; init; }
    [ObservableProperty] string recipient;
    [ObservableProperty] public IEnumerable<MessageUser> recipients;
    [ObservableProperty] string subject;
    [ObservableProperty] string body;
    [ObservableProperty] bool subjectHasError;
    [ObservableProperty] bool recipientHasError;
    private readonly SchoolQueueService service;

    public NewMessagePageViewModel(SchoolQueueService service)
    {
        Attachments = new ObservableCollection<MessageAttachment>();
        Title = AppResources.NewMessage;
        this.service = service;
    }

    public override async Task OnInitializedAsync()
    {
        // Fills the list that SendMessage filters to resolve the selected Recipient key.
        Recipients = await Repositories.Messages.GetUsers(Session.CurrentSubscription.Id, true);
    }

    [RelayCommand]
    async Task SendMessage()
    {
        // Both flags are set before the guard so the form can show every failing field at once,
        // not just the first.
        SubjectHasError = Subject.IsNullOrEmpty();
        RecipientHasError = string.IsNullOrEmpty(Recipient);

        if (!SubjectHasError && !RecipientHasError)
        {
            await HideKeyboardAsync();
            var message = new MessageOutbox()
            {
                To = Recipients.Where(x => x.Type == Recipient.Substring(0, 2) && x.Value == Recipient.Substring(2, Recipient.Length - 2)),
                Id = Guid.NewGuid(),
                Date = DateTime.Now,
                Priority = MessagePriority.Normal,
                Subject = Subject,
                Body = formatBody(Body),
                Attachments = Attachments
            };

            try
            {
                // The call is not awaited, and the send counts as successful only when the result
                // has both Ok and Value true.
                var messageRes = service.PostMessage(message);

                if (messageRes is { Ok: true, Value: true })
                {
                    await Repositories.Messages.AddMessage(Session.CurrentSubscription.Id, message, false);
                    await Toast.Make("Message envoyé", ToastDuration.Short, 14).Show();
                    await NavigateBack();
                    // Runs after navigation and passes the outbox type and the new message's id.
                    Session.MakeDataChanged(Models.MessageType.Outbox, message.Id.ToString());
                }
                else
                {
                   await Toast.Make("Message non envoyé", ToastDuration.Short, 14).Show();
                }
            }
            catch (Exception)
            {
                await Toast.Make("Message non envoyé, Vérifiez votre connection internet!", ToastDuration.Short, 14).Show();
            }
        }
    }

    string formatBody(string body)
    {
        // The text is HTML-encoded first, then line breaks become tags. "\r\n" is replaced before
        // the lone "\r" and "\n", so a Windows line break gives one <br/>, not two. For example,
        // "a<b\r\nc" becomes "<p>a&lt;b<br/>c</p>", and null gives "<p></p>".
        return body != null ? $"<p>{System.Net.WebUtility.HtmlEncode(body).Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>")}</p>" : "<p></p>";
    }

    [RelayCommand]
    async Task PickImage()
    {
        var file = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "Image à joindre SVP?",
            FileTypes = FilePickerFileType.Images
        });

        // A cancelled picker returns null, so nothing is added.
        if (file != null)
        {
            using var stream = await file.OpenReadAsync();
            var attachment = new MessageAttachment()
            {
                Name = file.FileName,
                ContentType = file.ContentType,
                Content = stream.ReadToEnd(),
            };
            Attachments.Add(attachment);
        }
    }

    [RelayCommand]
    async Task PickPdfDocument()
    {
        var file = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "PDF à joindre SVP?",
            FileTypes = FilePickerFileType.Pdf
        });

        if (file != null)
        {
            using var stream = await file.OpenReadAsync();
            var attachment = new MessageAttachment()
            {
                Name = file.FileName,
                ContentType = file.ContentType,
                Content = stream.ReadToEnd(),
            };
            Attachments.Add(attachment);
        }
    }

    [RelayCommand]
    async Task PickDocument()
    {
        // No FileTypes is set, so this picker does not filter by type, unlike the image and PDF
        // commands.
        var file = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "Fichier à joindre SVP?"
        });

        if (file != null)
        {
            using var stream = await file.OpenReadAsync();
            var attachment = new MessageAttachment()
            {
                Name = file.FileName,
                ContentType = file.ContentType,
                Content = stream.ReadToEnd(),
            };
            Attachments.Add(attachment);
        }
    }
}
