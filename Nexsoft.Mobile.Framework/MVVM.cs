// The maker's MVVM base: indicator state and page life cycle of every view model.
using CommunityToolkit.Mvvm.ComponentModel;

namespace Nexsoft.Mobile.Framework.MVVM;

public enum MessageType { None, Busy, Info, Error, NoInternet, CustomIcon }

public partial class ViewModelBase : ObservableObject
{
    [ObservableProperty] string title;
    /// <summary>
    /// Each change also raises PropertyChanged for IsNotBusy, which is computed from this flag and
    /// has no field of its own.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotBusy))] bool isBusy;
    [ObservableProperty] string loadingText;
    [ObservableProperty] string message;
    [ObservableProperty] string messageDescription;
    [ObservableProperty] MessageType messageType;
    [ObservableProperty] bool showBusyIndicator;
    // Set by the Lib's ShowPage (field "isInitialized") once OnInitializedAsync and OnInitialized have run.
    [ObservableProperty] bool isInitialized;
    Page page;

    public bool IsNotBusy => !IsBusy;
    public object Param { get; set; }

    // The page this view model is bound to; OnUnloaded runs when the page leaves the window.
    public Page Page
    {
        get => page;
        // The old page's Unloaded handler is detached before the swap. So reassigning a reused
        // view model fires OnUnloaded only for the page it now holds, never twice.
        set
        {
            if (page != null) page.Unloaded -= PageUnloaded;
            page = value;
            if (page != null) page.Unloaded += PageUnloaded;
        }
    }

    void PageUnloaded(object sender, EventArgs e) => OnUnloaded();

    public virtual void ApplyParameters() { }
    public virtual Task OnInitializedAsync() => Task.CompletedTask;
    public virtual void OnInitialized() { }
    protected virtual void OnUnloaded() { }

    /// <summary>
    /// Storing a message always clears IsBusy, so showing an error or no-internet state also hides
    /// the loading indicator.
    /// </summary>
    Task Set(MessageType type, string message, string description)
    {
        Message = message;
        MessageDescription = description;
        MessageType = type;
        IsBusy = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows loading by setting IsBusy only; Message and MessageType keep whatever was set before.
    /// </summary>
    public Task SetLoadingIndicator(string message = null)
    {
        LoadingText = message;
        IsBusy = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resets only the type and the busy flag; Message and MessageDescription keep their old text.
    /// </summary>
    public Task SetNoneIndicator()
    {
        MessageType = MessageType.None;
        IsBusy = false;
        return Task.CompletedTask;
    }

    public Task SetErrorIndicator(string message, string description = "") => Set(MessageType.Error, message, description);
    public Task SetErrorOccuredIndicator() => Set(MessageType.Error, "Une erreur est survenue", string.Empty);
    /// <summary>
    /// Every setter here does its work synchronously and returns an already completed task.
    /// </summary>
    public Task SetInternetNotAvailableIndicators() => Set(MessageType.NoInternet, "Internet non disponible !", "Une connexion Internet est requise");
}
