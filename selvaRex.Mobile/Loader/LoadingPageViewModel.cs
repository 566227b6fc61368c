/*
 * Holds the bindable state of the loading screen: version text, busy flag, loading text, and a
 * typed message with a description. Each property setter raises PropertyChanged only when its
 * value changes. The Set...Indicator helpers switch the screen between busy, information, error,
 * no-internet and plain states by assigning several properties together on a thread-pool task. The
 * refresh command does no work itself and only raises Refreshandler for its subscribers.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Nexsoft.Mobile.Framework.MVVM;

namespace selvaRex.Mobile.Loader
{
    public class LoadingPageViewModel : INotifyPropertyChanged
    {
        string appVersion;
        string loadingText;
        string message;
        string messageDescription;
        string messageError;
        MessageType messageType;
        /// <summary>
        /// Starts as true so the screen shows as busy before any indicator helper is called.
        /// </summary>
        bool isBusy = true;

        public LoadingPageViewModel()
        {            
            RefreshCommand = new Command(OnRefresh);
            // Keeps only the major and minor parts, so "2.3.1" becomes "2.3"; a version string
            // that Version can't parse throws here and the view model is not created.
            AppVersion = new Version(VersionTracking.CurrentVersion).ToString(2);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed, though the
        /// setters below pass it explicitly with nameof.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));        

        #region ---- Refresh -------------------------------------------            

        /// <summary>
        /// Raised with empty arguments each time RefreshCommand executes; with no subscriber the
        /// command does nothing.
        /// </summary>
        public event EventHandler Refreshandler;

        void OnRefresh()            
            => this.Refreshandler?.Invoke(this, EventArgs.Empty);

        #endregion

        #region --------- Properties -----------------            
        public string AppVersion
        {
            get => appVersion;
            set
            {
                // An equal value raises nothing, and every setter below repeats this guard, so
                // reassigning the same value does not make bindings update.
                if (appVersion != value)
                {
                    appVersion = value;
                    OnPropertyChanged(nameof(AppVersion));
                }
            }
        }
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }
        public string LoadingText
        {
            get => loadingText;
            set
            {
                if (loadingText != value)
                {
                    loadingText = value;
                    OnPropertyChanged(nameof(LoadingText));
                }
            }
        }        
        public string Message
        {
            get => message;
            set
            {
                if (message != value)
                {
                    message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }
        public string MessageDescription
        {
            get => messageDescription;
            set
            {
                if (messageDescription != value)
                {
                    messageDescription = value;
                    OnPropertyChanged(nameof(MessageDescription));
                }
            }
        }
        public string MessageError
        {
            get => messageError;
            set
            {
                if (messageError != value)
                {
                    messageError = value;
                    OnPropertyChanged(nameof(MessageError));
                }
            }
        }
        public MessageType MessageType
        {
            get => messageType;
            set
            {
                if (messageType != value)
                {
                    messageType = value;
                    OnPropertyChanged(nameof(MessageType));
                }
            }
        }
        #endregion        

        #region Commands
        public ICommand RefreshCommand { get; }        
        #endregion

        #region --------- Helpers -----------------
        /// <summary>
        /// Runs the action on a thread-pool thread and completes when it finishes, so the property
        /// setters and the PropertyChanged events they raise run off the calling thread; an
        /// exception from the action surfaces through the awaited task.
        /// </summary>
        async Task RunOnBG(Action action) 
            => await Task.Run(async () => { action.Invoke(); });

        public async Task SetLoadingIndicator(string message) 
            => await RunOnBG(() => { LoadingText = message;IsBusy = true; });

        /// <summary>
        /// Clears only the type and the busy flag, so Message and MessageDescription keep their
        /// last text.
        /// </summary>
        public async Task SetNoneIndicator() 
            => await RunOnBG(() => { MessageType = MessageType.None; IsBusy = false; });

        public async Task SetInformationIndicator(string message, string description) 
            => await RunOnBG(() =>
            {
                Message = message;
                MessageDescription = description;
                MessageType = MessageType.Info;
                IsBusy = false;
            });

        /// <summary>
        /// Passes an empty description, which replaces any earlier one.
        /// </summary>
        public Task SetInformationIndicator(string message) 
            => SetInformationIndicator(message, string.Empty);

        public Task SetErrorIndicator(string message) 
            => SetErrorIndicator(message, string.Empty);

        public async Task SetErrorIndicator(string message,string description) 
            => await RunOnBG(() =>
            {
                Message = message;
                MessageDescription = description;
                MessageType = MessageType.Error;
                IsBusy = false;
            });
        
        /// <summary>
        /// Sets fixed French texts for the missing-connection state together with the NoInternet
        /// type.
        /// </summary>
        public async Task SetInternetNotAvailableIndicators()
            => await RunOnBG(() =>
            {
                Message = "Internet non disponible !";
                MessageDescription = "Une connexion Internet est requise";
                MessageType = MessageType.NoInternet;
                IsBusy = false;
            });
        #endregion
    }
}
