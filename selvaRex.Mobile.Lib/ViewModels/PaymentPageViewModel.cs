/*
 * View model for the payment page: it builds per-year summary pivots and a payment history list
 * from the invoice repository for the current subscription, and exposes display flags copied from
 * CltSettings. Initialization sets the title, subscribes to session status changes and loads data.
 * Each status change reloads, and unloading unsubscribes. Refresh, when internet access is
 * available, fetches settings and payments from the data service, stores them, re-reads the flags
 * and reloads.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Nexsoft.Mobile.Framework.Extensions;
using IConnectivity = Microsoft.Maui.Networking.IConnectivity;
using NetworkAccess = Microsoft.Maui.Networking.NetworkAccess;

namespace selvaRex.Mobile.Lib.ViewModels;

public partial class PaymentPageViewModel : AppViewModelBase
{
    /// <summary>
    /// Display flags bound by the view, copied from CltSettings here in the constructor and again
    /// after a successful settings refresh.
    /// </summary>
    [ObservableProperty] bool showPaymentSummeries;
    [ObservableProperty] bool showPaymentPeriodes;
    [ObservableProperty] bool showPaymentDetails;
    [ObservableProperty] bool showPaymentAmounts;
    [ObservableProperty] bool dontShowPaymentAmounts;
    /// <summary>
    /// True only when a load completes with no history entries. Each load clears it first.
    /// </summary>
    [ObservableProperty] bool messageEmptyVisible;

    private readonly IConnectivity connectivity;

    public PaymentPageViewModel(IConnectivity connectivity)
    {
        Summaries = new ObservableCollection<PaymentSummaryPivot>();
        InvoicesDatasource = new ObservableCollection<PaymentHistory>();
        this.connectivity = connectivity;

        ShowPaymentSummeries = CltSettings.ShowPaymentSummeries;
        ShowPaymentPeriodes = CltSettings.ShowPaymentPeriodes;
        ShowPaymentDetails = CltSettings.ShowPaymentDetails;
        ShowPaymentAmounts = CltSettings.ShowPaymentAmounts;
        DontShowPaymentAmounts = CltSettings.DontShowPaymentAmounts;
    }

    public ObservableCollection<PaymentSummaryPivot> Summaries { get; }
    public ObservableCollection<PaymentHistory> InvoicesDatasource { get; }

    public override async Task OnInitializedAsync()
    {
        Title = Session.CurrentSubscription?
            .GetFeatureTitle(FeatureEnum.Payment);

        // This handler must be removed in OnUnloaded, or the session keeps this view model alive
        // and keeps triggering reloads.
        Session.StatusChanged += StatusChanged;
        await LoadData();
    }

    async void StatusChanged(bool status)
    {
        await LoadData();
    }

    protected override void OnUnloaded()
    {
        Session.StatusChanged -= StatusChanged;
    }

    async Task LoadData()
    {
        try
        {
            // Status events may arrive off the main thread. The load is re-dispatched and this
            // call returns, so the bound collections are only modified on the main thread.
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(async
                    () => { await LoadData(); });
                return;
            }

            MessageEmptyVisible = false;
            await SetLoadingIndicator(Language.Resources("Waiting").ToString());

            // Both collections are cleared first so repeated loads do not append duplicates.
            Summaries.Clear();
            InvoicesDatasource.Clear();

            if (Session.CurrentSubscription != null)
            {
                var summaries = await Repositories.Invoices
                    .GetSummaries(Session.CurrentSubscription.Id)
                    .ConfigureAwait(true);

                var periodes = await Repositories.Invoices
                    .GetPeriodes(Session.CurrentSubscription.Id)
                    .ConfigureAwait(true);

                // One pivot per distinct year, in ascending order. Within a year, rows are grouped
                // by Name and amounts are summed by Type. For example, "Dû" rows of 50 and 30 plus
                // a "Payé" row of 60 give a detail of (name, 80, 60, 0). Rows with any other Type
                // fall into no column.
                foreach (var year in summaries.Select(x => x.Year).Distinct().OrderBy(x => x))
                {
                    var details = summaries.Where(x => x.Year == year)
                        .GroupBy(x => x.Name)
                        .Select(g => new PaymentSummaryDetail(
                            g.Key,
                            g.Where(x => x.Type == "Dû").Sum(x => x.Amount),
                            g.Where(x => x.Type == "Payé").Sum(x => x.Amount),
                            g.Where(x => x.Type == "Reste").Sum(x => x.Amount)));

                    // If the periods result is null, an empty sequence is passed instead.
                    Summaries.Add(new PaymentSummaryPivot(year, details, periodes?.Where(x => x.Year == year) ?? Enumerable.Empty<PaymentPeriode>()));
                }

                InvoicesDatasource.AddRange(await Repositories.Invoices
                    .GetHistories(Session.CurrentSubscription.Id));
            }

            await SetNoneIndicator();
            // The empty message depends only on the history list, not on the summaries.
            MessageEmptyVisible = InvoicesDatasource.Count == 0;
        }
        catch (Exception ex)
        {
            _ = ex;
            System.Diagnostics.Debugger.Break();
            // Whatever was added before the failure stays in the collections.
            await SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
        }
    }

    [RelayCommand]
    async Task ShowInvoice(PaymentHistory history)
    {
    }

    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            // Without internet access, Refresh does nothing.
            if (connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var result = await Services.DataService.GetSettings();

                if (result != null && result.Ok && result.Value != null)
                {
                    // The settings are stored and the session reloads them before the flags below
                    // are read again.
                    await Repositories.Params.UpdateSettings(result.Value.ClientSettings);
                    await Session.LoadClientSettings();

                    ShowPaymentSummeries = CltSettings.ShowPaymentSummeries;
                    ShowPaymentPeriodes = CltSettings.ShowPaymentPeriodes;
                    ShowPaymentDetails = CltSettings.ShowPaymentDetails;
                    ShowPaymentAmounts = CltSettings.ShowPaymentAmounts;
                    DontShowPaymentAmounts = CltSettings.DontShowPaymentAmounts;
                }

                var response = await Services.DataService.GetPayments();

                // Payments are stored only when a subscription is selected. LoadData then rebuilds
                // both collections from the repository.
                if (response != null && response.Ok && response.Value != null && Session.CurrentSubscription != null)
                {
                    await Repositories.Invoices.Update(Session.CurrentSubscription.Id, response.Value);
                    await LoadData();
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
