/*
 * A view model for a teachers page that lists the teachers of the session's current child and, for
 * parent profiles, shows a row of child tiles to pick from. Loading reads from the current
 * subscription in Session. Refresh fetches teachers from the data service when online, stores them
 * in the subscriptions repository, then rebuilds the tiles and the list. Choosing a child sets
 * SelectedChild, whose change handler marks the matching tile, writes Session.CurrentChildId and
 * scrolls to it. Session.StatusChanged is subscribed on initialization and unsubscribed on unload,
 * and a false status empties both collections.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Humanizer;
using Language = selvaRex.Mobile.Lib.Models.Language;
using Nexsoft.Mobile.Framework.ViewModels;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui;
using Microsoft.Maui.Networking;

namespace selvaRex.Mobile.Lib.ViewModels;

using System.Diagnostics;

public partial class TeachersPageViewModel : AppViewModelBase
{
	#region Fields

	private readonly IConnectivity connectivity;
	private CollectionView childrenCollectionView;
	/// <summary>
	/// Stays true until the first UpdateSelection pass, so the first selection of the tile at index
	/// 0 does not scroll.
	/// </summary>
	private bool start = true;

	#endregion
	#region Constructors
	public TeachersPageViewModel(IConnectivity connectivity)
	{
		this.Teachers = new ObservableCollection<TeacherWI>();
		this.Children = new ObservableCollection<TileInfo>();
		this.connectivity = connectivity;
	}

	#endregion

	#region Overriden Methods

	public override async Task OnInitializedAsync()
	{
		this.Title = Session.CurrentSubscription?.GetFeatureTitle(FeatureEnum.Teachers);
		// The view is looked up before LoadData because UpdateSelection scrolls it as soon as
		// SelectedChild changes.
		this.childrenCollectionView = this.GetControleValue<CollectionView>("childrenCollectionView");
		Session.StatusChanged += StatusChanged;
		await this.LoadData();
	}

	private async void StatusChanged(bool status)
	{
		if (status == true)
		{
			await this.LoadData();
		}
		else
		{
			this.Children.Clear();
			this.Teachers.Clear();
		}
	}

	protected override void OnUnloaded()
	{
		Session.StatusChanged -= StatusChanged;
	}

	private async Task LoadData()
	{
		try
		{
			// A call from a background thread, such as one from StatusChanged, is re-posted to the
			// main thread and returns at once without waiting for that load.
			if (!MainThread.IsMainThread)
			{
				MainThread.BeginInvokeOnMainThread(async () => await this.LoadData());
				return;
			}
			await this.SetLoadingIndicator(Language.Resources("Waiting").ToString());
			this.Teachers.Clear();
			if (Session.CurrentSubscription != null)
			{
				// Tiles are built only while Children is empty, so Refresh clears it to get tiles
				// with new teacher counts.
				if (!this.Children.Any())
				{
					this.IsParent = Session.CurrentSubscription.Profile == Profile.Parent;
					if (Session.CurrentSubscription.Profile == Profile.Parent)
					{
						foreach (var subscription in Session.CurrentSubscription.GetChildren())
						{
							this.Children.Add(new TileInfo(subscription,
								subscription.TeachersCount));
						}
					}
				}
				// A changed value raises the property change that runs UpdateSelection.
				this.SelectedChild = Session.CurrentChildId;
				this.SelectedChildName = this.SelectedChild.HasValue ? this.Children.Where(x => x.Id == this.SelectedChild.Value).SingleOrDefault()?.Title : String.Empty;

				await this.LoadTeachers();
			}
			await this.SetNoneIndicator();
		}
		catch (Exception ex)
		{
			Debugger.Break();
			await this.SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
		}
	}

	private async Task LoadTeachers()
	{
		this.MessageEmptyVisible = false;
		this.Teachers.Clear();
		if (Session.CurrentSubscription != null)
		{
			if (Session.CurrentChildId.IsAssigned())
			{
				// Pre-increment makes the first teacher get 101, the next 102, and so on.
				int index = 100;
				foreach (var teacher in Session.CurrentSubscription.GetTeachers(Session.CurrentChildId))
				{
					this.Teachers.Add(new TeacherWI(teacher, ++index));
				}
			}
		}
		this.MessageEmptyVisible = this.Teachers.Count == 0;
	}
	[RelayCommand]
	private async Task Refresh()
	{
		try
		{
			if (Session.CurrentSubscription != null && this.connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				await this.SetLoadingIndicator();
				var teachers = await this.Services.DataService.GetTeachers(Session.CurrentSubscription.Id);
				if (teachers.IsAssigned()
					&& teachers.Ok
					&& teachers.Value.IsAssigned())
				{
					await this.Repositories.Subscriptions.Update(Session.CurrentSubscription.Id,
						teachers.Value);
					// LoadData then builds new tile objects, and UpdateSelection marks them again
					// because an unchanged SelectedChild raises no change.
					this.Children.Clear();
					await this.LoadData();
					this.UpdateSelection();
				}
			}
			await this.SetNoneIndicator();
		}
		catch (Exception ex)
		{
			await this.SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
		}
	}

	public ObservableCollection<TeacherWI> Teachers { get; }
	public ObservableCollection<TileInfo> Children { get; }

	private void UpdateSelection()
	{
		foreach (var (item, index) in this.Children.Select((item, index) => (item, index)))
		{
			var selected = Equals(item.Id, this.SelectedChild);
			if (selected)
			{
				Session.CurrentChildId = item.Id;
				// Scrolls except on the first pass when the selected tile is at index 0. For
				// example, a first pass selecting index 2 scrolls, but one selecting index 0 does
				// not.
				if (!this.start || index != 0)
				{
					this.childrenCollectionView.ScrollTo(index, position: ScrollToPosition.Start);
				}
			}
			item.IsSelected = selected;
		}
		start = false;
	}

	protected override void OnPropertyChanged(PropertyChangedEventArgs e)
	{
		base.OnPropertyChanged(e);
		if (e.PropertyName == nameof(this.SelectedChild))
		{
			this.UpdateSelection();
		}
	}

	#endregion
	#region Commands
	/// <summary>
	/// This command overload records the chosen child, and the parameterless LoadTeachers fills the
	/// list.
	/// </summary>
	[RelayCommand]
	private async Task LoadTeachers(Guid? childId)
	{
		this.SelectedChild = childId;
		// A null child clears the name but leaves the current teacher list unchanged.
		if (childId == null)
		{
			this.SelectedChildName = null;
			return;
		}
		try
		{
			this.SelectedChildName = this.SelectedChild.HasValue ? this.Children.Where(x => x.Id == this.SelectedChild.Value).SingleOrDefault()?.Title : String.Empty;
			await this.SetLoadingIndicator(Language.Resources("Waiting").ToString());
			await this.LoadTeachers();
			await this.SetNoneIndicator();
		}
		catch (Exception ex)
		{
			Debugger.Break();
			await this.SetErrorIndicator(Language.Resources("ErrorOccurred").ToString());
		}
	}

	#endregion
	#region Observable Properties

	[ObservableProperty]
	private bool messageEmptyVisible;
	[ObservableProperty]
	private bool isParent;
	[ObservableProperty]
	private Guid? selectedChild;
	[ObservableProperty]
	private String selectedChildName;

	#endregion
}
