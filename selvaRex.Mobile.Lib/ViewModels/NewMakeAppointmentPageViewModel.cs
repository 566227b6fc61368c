/*
 * Appointment request form. The user picks a child, that child's teachers or the children as
 * people concerned, and proposed dates; these are collected into lists of display strings.
 * SendMessage checks the subject, builds one outbox message with HTML-encoded body text, and posts
 * it through the queue service. Only after the service confirms does it store the message locally,
 * show a toast, navigate back and signal the outbox change.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Syncfusion.Maui.Popup;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class NewMakeAppointmentPageViewModel : AppViewModelBase
{
    private readonly SchoolQueueService service;

    [ObservableProperty] bool administration = true;
    [ObservableProperty] bool teachers;
    [ObservableProperty] string subject;
    [ObservableProperty] string body;
    [ObservableProperty] bool subjectHasError;
    [ObservableProperty] IEnumerable<StudentUser> children;
    [ObservableProperty] StudentUser selectedChild;
    [ObservableProperty] DateTime? selectedAvaibilityDate;

    public ObservableCollection<CheckedItem> ChildTeachers { get; } = [];
    public ObservableCollection<CheckedItem> Childs { get; } = [];
    public ObservableCollection<string> ConcernedList { get; } = [];
    public ObservableCollection<string> AvailabilityList { get; } = [];
    /// <summary>
    /// Proposed dates are limited to a range from tomorrow to three months from today, both
    /// computed when the view model is created.
    /// </summary>
    public DateTime MinimumAvaibilityDate { get; } = DateTime.Today.AddDays(1);
    public DateTime MaximumAvaibilityDate { get; } = DateTime.Today.AddMonths(3);

    public NewMakeAppointmentPageViewModel(SchoolQueueService service)
    {
        this.service = service;
        Title = "Demande de rendez-vous";
    }

    /// <summary>
    /// Selects the first child and loads that child's teachers. With no subscription, both lists
    /// are empty and SelectedChild is null.
    /// </summary>
    public override async Task OnInitializedAsync()
    {
        Children = Session.CurrentSubscription?.GetChildren()?.ToList() ?? [];
        Childs.Clear();
        foreach (var child in Children)
            Childs.Add(new CheckedItem(child.Id.ToString(), new Language(child.FullName)));
        SelectedChild = Children.FirstOrDefault();
        LoadChildTeachers();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Builds the list again from SelectedChild, so it must be called after the selection changes.
    /// A null child or a child with null Teachers gives an empty list.
    /// </summary>
    public void LoadChildTeachers()
    {
        ChildTeachers.Clear();
        foreach (var t in SelectedChild?.Teachers ?? [])
            ChildTeachers.Add(new CheckedItem(t.Id.ToString(), new Language(t.FullName)));
    }

    /// <summary>
    /// Finds a popup on the page by its name.
    /// </summary>
    SfPopup Popup(string name) => GetControleValue<SfPopup>(name);

    [RelayCommand]
    void OpenConcernedPopup() => Popup(Teachers ? "tpopup" : "spopup").IsOpen = true;

    [RelayCommand]
    void OpenAvaibilityPopup() => Popup("apopup").IsOpen = true;

    /// <summary>
    /// Adds checked items by their French label and skips labels already in the list. It never
    /// removes entries, and unchecked items are ignored.
    /// </summary>
    void AddChecked(IEnumerable<CheckedItem> items)
    {
        foreach (var i in items.Where(x => x.Checked && !ConcernedList.Contains(x.Label.French)))
            ConcernedList.Add(i.Label.French);
    }

    [RelayCommand]
    void AddConcernedTeachers() => AddChecked(ChildTeachers);

    [RelayCommand]
    void AddConcernedChildren() => AddChecked(Childs);

    [RelayCommand]
    void AddAvaibility()
    {
        // A null date is ignored. The same date can be added twice.
        if (SelectedAvaibilityDate is DateTime d)
            AvailabilityList.Add(d.ToString("dd/MM/yyyy HH:mm"));
    }

    [RelayCommand]
    Task Back() => NavigateBack();

    [RelayCommand]
    async Task SendMessage()
    {
        // Stops before anything else when the subject is empty or whitespace, and sets the flag
        // the view shows as an error.
        SubjectHasError = string.IsNullOrWhiteSpace(Subject);
        if (SubjectHasError)
            return;

        await HideKeyboardAsync();
        // The body is HTML-encoded and then line breaks become <br/>. For example, "a<b" then a
        // newline then "c" becomes <p>a&lt;b<br/>c</p>.
        var message = new MessageOutbox
        {
            Type = MessageCategory.Appointment,
            To = await Repositories.Messages.GetRecipients(Session.CurrentSubscription.Id, true, MessageCategory.Appointment),
            Id = Guid.NewGuid(),
            Date = DateTime.Now,
            Priority = MessagePriority.Normal,
            Subject = Subject,
            Body = $"<p>{System.Net.WebUtility.HtmlEncode(Body ?? string.Empty).Replace("\n", "<br/>")}</p>",
            Appointment = new MessageAppointment(Administration, Teachers, string.Join(", ", ConcernedList), null, string.Join(", ", AvailabilityList))
        };
        try
        {
            // Only a result with Ok and Value both true counts as sent. Any other result shows the
            // failure toast and leaves the form open.
            if (service.PostMessage(message) is { Ok: true, Value: true })
            {
                await Repositories.Messages.AddMessage(Session.CurrentSubscription.Id, message, false);
                await Toast.Make("Message envoyé", ToastDuration.Short, 14).Show();
                await NavigateBack();
                // Raised after navigating back, so pages that listen for outbox changes can
                // reload.
                Session.MakeDataChanged(Models.MessageType.Outbox, message.Id.ToString());
            }
            else
                await Toast.Make("Message non envoyé", ToastDuration.Short, 14).Show();
        }
        catch (Exception)
        {
            await Toast.Make("Message non envoyé, Vérifiez votre connection internet!", ToastDuration.Short, 14).Show();
        }
    }
}
