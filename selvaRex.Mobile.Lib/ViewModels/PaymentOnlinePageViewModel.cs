/*
 * Works out which online-payment reference to show a parent and lets them copy it or open the
 * payment page. On initialization it reads the current subscription's children and their
 * references, then loads the payment link from the parameters repository. The two commands rely on
 * the PaymentRef and PaiementLink values set there.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class PaymentOnlinePageViewModel : AppViewModelBase
    {
        /// <summary>
        /// Gets or sets the reference where to fill for online payment.
        /// </summary>
        [ObservableProperty]
        private string paymentRef;
        /// <summary>
        /// Gets or sets the list of student and ref payment list allocated to parent.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<StudentRefPayment> studentRefPaymentList;
        /// <summary>
        /// Gets or sets the online payment link.
        /// </summary>
        [ObservableProperty]
        private string paiementLink;


        /// <summary>
        /// On Initialized Async
        /// </summary>
        /// <returns></returns>
        public override async Task OnInitializedAsync()
        {
            Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.PaymentOnline);
            // Builds one entry per child, pairing the child's full name with the value of its
            // RefAbonnemet extra-data item, or null when the child has none.
            var list = Session.CurrentSubscription?.GetChildren()?.Select(x => new StudentRefPayment(x.FullName, x.ExtraData?.Where(i => i.Code == (int)ExtraDataKeys.RefAbonnemet)?.Select(i => i.Value)?.SingleOrDefault()));
            // With no subscription or no children, the parent's own reference is used.
            if (list == null || !list.Any())
            {
                PaymentRef = Session.CurrentSubscription?.GetParent()?.ExtraData?.Where(x => x.Code == (int)ExtraDataKeys.RefAbonnemet)?.Select(x => x.Value)?.SingleOrDefault();
            }
            else if (list.All(x => x.RefPayment == list.First().RefPayment))
            {
                // Reached when every child has the same reference, including all null; for two
                // children both holding "A", PaymentRef becomes "A".
                PaymentRef = list.First().RefPayment;
                // A shared reference that is null or empty falls back to the parent's reference.
                if (string.IsNullOrEmpty(PaymentRef))
                {
                    PaymentRef = Session.CurrentSubscription?.GetParent()?.ExtraData?.Where(x => x.Code == (int)ExtraDataKeys.RefAbonnemet)?.Select(x => x.Value)?.SingleOrDefault();
                }
            }
            else
            {
                // When the children's references differ, the per-child list is shown instead and
                // PaymentRef is left unset here.
                StudentRefPaymentList = new ObservableCollection<StudentRefPayment>(list);
            }

            // The link is read under the "online-payment-link" key after the references are
            // resolved.
            PaiementLink = await Repositories.Params.Get<string>("online-payment-link");

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Proceed to Payment implementation.
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        private async Task ProceedToPayment()
        {
            // With no link loaded, the command does nothing.
            if (!String.IsNullOrEmpty(PaiementLink))
            {
                try
                {
                    await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(PaiementLink);
                }
                catch (Exception)
                {
                    // A failure to open the link is reported with a long toast rather than
                    // rethrown.
                    await Toast.Make(AppResources.ErrorOccurred, ToastDuration.Long, 14).Show();
                }
            }
        }

        /// <summary>
        /// Copy implementation.
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        private async Task Copy()
        {
            // Copies PaymentRef as it stands, so it reflects only the single shared or parent
            // reference.
            await Clipboard.Default.SetTextAsync(PaymentRef);            
            await Toast.Make("La référence de paiement a été copiée dans le presse-papiers.", textSize: 14).Show();
        }

    }
}
