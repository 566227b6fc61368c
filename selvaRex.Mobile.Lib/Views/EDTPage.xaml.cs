/*
 * Shows a Syncfusion scheduler page and asks the bound view model to reload its data whenever the
 * scheduler's view changes.
 */
using CommunityToolkit.Mvvm.Messaging;
using selvaRex.Mobile.Lib.ViewControls.Common;
using selvaRex.Mobile.Lib.ViewModels;
using Nexsoft.Mobile.Framework.MVVM;
using Syncfusion.Maui.Scheduler;
using System;
using DateTime = System.DateTime;

namespace selvaRex.Mobile.Lib.Views;

public partial class EDTPage : ContentPage
{
    /// <summary>
    /// Recomputed on each access, so it is null unless BindingContext holds an EDTPageViewModel.
    /// </summary>
    private EDTPageViewModel viewModel => BindingContext as EDTPageViewModel;
    public EDTPage()
	{
		InitializeComponent();
	}


    private async void SfScheduler_ViewChanged(object? sender, SchedulerViewChangedEventArgs e)
    {
        // The event raiser does not wait for this reload.
        await viewModel.LoadEDT();
    }
}
