/*
 * Shows one textbook entry and keeps its Done checkbox saved. Attachments are written to the cache
 * directory and then opened in the file viewer.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class ShowTextbookPageViewModel : AppViewModelBase
{
    [ObservableProperty] private TextbookModel model;
    [ObservableProperty] private bool done;

    // Set by ShowPage: Param (the entry id, from the list) or UId and StudentId (from a notification).
    public Guid? UId { get; set; }
    public Guid? StudentId { get; set; }

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Textbook);
        Model = Param is Guid id
            ? await Repositories.Textbook.Get(id)
            : await Repositories.Textbook.Get(Session.CurrentSubscription.Id, StudentId.GetValueOrDefault(), UId.GetValueOrDefault());
        // Set after Model is assigned, so the change handler sees equal values and does not write
        // back to the repository.
        Done = Model?.Done ?? false;
    }

    /// <summary>
    /// Saves only a real change, so setting the same value again does nothing. A null Model ignores
    /// the toggle.
    /// </summary>
    async partial void OnDoneChanged(bool value)
    {
        if (Model != null && Model.Done != value)
        {
            Model.Done = value;
            await Repositories.Textbook.SetDone(Model.Id, value);
        }
    }

    [RelayCommand]
    async Task OpenAttachment(TextbookDocumentAttachment doc)
    {
        if (doc?.Content == null)
            return;
        // The file name comes from the attachment, so opening two attachments with the same name
        // overwrites the same cache file.
        var path = Path.Combine(FileSystem.CacheDirectory, doc.Name);
        await File.WriteAllBytesAsync(path, doc.Content);
        await Shell.Current.Navigation.PushAsync(new FileViewerPage(path, doc.Name, doc.Type.ToString()));
    }
}
