namespace selvaRex.Mobile.Lib.ViewModels;

// Shows HTML given by ShowPage (QueryParams Title and Content): a page from the app's storage, or a web address.
public partial class HtmlViewerPageViewModel : AppViewModelBase
{
    [ObservableProperty] private string content;
    [ObservableProperty] private FlyoutBehavior flyoutBehavior = FlyoutBehavior.Disabled;

    public bool IsUrl => Content?.StartsWith("http", StringComparison.OrdinalIgnoreCase) == true;
    public bool IsLocale => !IsUrl;
    public string BaseUrl => IsUrl ? Content : FileSystem.AppDataDirectory;

    public override void OnInitialized() => FlyoutBehavior = Session.CurrentSubscription == null ? FlyoutBehavior.Disabled : FlyoutBehavior.Flyout;

    partial void OnContentChanged(string value)
    {
        OnPropertyChanged(nameof(IsUrl));
        OnPropertyChanged(nameof(IsLocale));
        OnPropertyChanged(nameof(BaseUrl));
    }
}
