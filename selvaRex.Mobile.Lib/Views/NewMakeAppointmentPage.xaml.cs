/*
 * Builds the appointment form in code. It has a send toolbar button and three Ajouter/Annuler
 * popups, whose accept buttons run view model commands for teachers, children and availability. A
 * grid stacks the meet-with radio choices, the concerned and availability lists, a subject field
 * with error binding, and a comment editor. Popups and lists get their content from template
 * factories in the other parts of the class. Swiping a list row to its end removes that string
 * from the matching view model collection.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.ViewControls.Common;

namespace selvaRex.Mobile.Lib.Views;

public partial class NewMakeAppointmentPage
{
	/// <summary>
	/// Must run before anything reads the six popup, list or editor fields, which the attributes
	/// mark as assigned here. The indexer lookups for PageStatusBarStyle and BorderDashStyle throw
	/// when the key is missing, unlike FindResource.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("tpopup")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("spopup")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("apopup")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("lvconcerned")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("lvavailability")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("txtBody")]
	private void InitializeComponent()
	{
		tpopup = new Syncfusion.Maui.Popup.SfPopup();
		spopup = new Syncfusion.Maui.Popup.SfPopup();
		apopup = new Syncfusion.Maui.Popup.SfPopup();
		lvconcerned = new Syncfusion.Maui.ListView.SfListView();
		lvavailability = new Syncfusion.Maui.ListView.SfListView();
		txtBody = new Editor();

		var rootLayout = new Grid();

		Style = (Style)Application.Current!.Resources["PageStatusBarStyle"];
		this.SetBinding(Page.TitleProperty, "Title");

		var sendItem = new ToolbarItem();
		sendItem.SetBinding(MenuItem.CommandProperty, "SendMessageCommand");
		sendItem.IconImageSource = new FontImageSource
		{
			FontFamily = "Icons",
			Glyph = "\uE80D",
			Size = 20d,
		};
		ToolbarItems.Add(sendItem);

		rootLayout.Children.Add(new BG());

		tpopup.ShowHeader = true;
		tpopup.ShowFooter = true;
		tpopup.AutoSizeMode = Syncfusion.Maui.Popup.PopupAutoSizeMode.Height;
		tpopup.HeaderTitle = "Enseignants concernés";
		tpopup.AppearanceMode = Syncfusion.Maui.Popup.PopupButtonAppearanceMode.TwoButton;
		tpopup.AcceptButtonText = "Ajouter";
		tpopup.DeclineButtonText = "Annuler";
		tpopup.SetBinding(Syncfusion.Maui.Popup.SfPopup.AcceptCommandProperty, "AddConcernedTeachersCommand");
		tpopup.ContentTemplate = new DataTemplate(LoadConcernedTeachersTemplate);
		rootLayout.Children.Add(tpopup);

		spopup.ShowHeader = true;
		spopup.ShowFooter = true;
		spopup.AutoSizeMode = Syncfusion.Maui.Popup.PopupAutoSizeMode.Height;
		spopup.HeaderTitle = "Enfant concernés";
		spopup.AppearanceMode = Syncfusion.Maui.Popup.PopupButtonAppearanceMode.TwoButton;
		spopup.AcceptButtonText = "Ajouter";
		spopup.DeclineButtonText = "Annuler";
		spopup.SetBinding(Syncfusion.Maui.Popup.SfPopup.AcceptCommandProperty, "AddConcernedChildrenCommand");
		spopup.ContentTemplate = new DataTemplate(LoadConcernedChildrenTemplate);
		rootLayout.Children.Add(spopup);

		apopup.ShowHeader = true;
		apopup.ShowFooter = true;
		apopup.AutoSizeMode = Syncfusion.Maui.Popup.PopupAutoSizeMode.Height;
		apopup.HeaderTitle = "Disponibilité";
		apopup.AppearanceMode = Syncfusion.Maui.Popup.PopupButtonAppearanceMode.TwoButton;
		apopup.AcceptButtonText = "Ajouter";
		apopup.DeclineButtonText = "Annuler";
		apopup.SetBinding(Syncfusion.Maui.Popup.SfPopup.AcceptCommandProperty, "AddAvaibilityCommand");
		apopup.ContentTemplate = new DataTemplate(LoadAvailabilityPopupTemplate);
		rootLayout.Children.Add(apopup);

		var formGrid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star),
			},
			Margin = new Thickness(10d, 5d),
		};

		formGrid.Children.Add(new Label { Text = "Rencontrer" });

		var meetWithGroup = new Syncfusion.Maui.Buttons.SfRadioGroup
		{
			Orientation = StackOrientation.Vertical,
		};
		Grid.SetRow(meetWithGroup, 1);

		var administrationButton = new Syncfusion.Maui.Buttons.SfRadioButton { Text = "Administration" };
		administrationButton.SetBinding(Syncfusion.Maui.Buttons.SfRadioButton.IsCheckedProperty, "Administration");
		meetWithGroup.Children.Add(administrationButton);

		var teachersButton = new Syncfusion.Maui.Buttons.SfRadioButton { Text = "Enseignants" };
		teachersButton.SetBinding(Syncfusion.Maui.Buttons.SfRadioButton.IsCheckedProperty, "Teachers");
		meetWithGroup.Children.Add(teachersButton);

		formGrid.Children.Add(meetWithGroup);

		Grid.SetRow(lvconcerned, 2);
		lvconcerned.SetBinding(Syncfusion.Maui.ListView.SfListView.ItemsSourceProperty, "ConcernedList");
		lvconcerned.ItemSpacing = new Thickness(0d);
		lvconcerned.AutoFitMode = Syncfusion.Maui.ListView.AutoFitMode.Height;
		lvconcerned.Margin = new Thickness(0d, 10d);
		lvconcerned.AllowSwiping = true;
		lvconcerned.SelectionMode = Syncfusion.Maui.ListView.SelectionMode.Multiple;
		lvconcerned.SwipeOffset = 360d;
		lvconcerned.SwipeThreshold = 30d;
		lvconcerned.SwipeEnded += lvconcerned_SwipeEnded;
		lvconcerned.HeaderTemplate = new DataTemplate(LoadConcernedHeaderTemplate);
		lvconcerned.ItemTemplate = new DataTemplate(LoadConcernedItemTemplate);
		lvconcerned.EndSwipeTemplate = new DataTemplate(LoadConcernedEndSwipeTemplate);
		formGrid.Children.Add(lvconcerned);

		Grid.SetRow(lvavailability, 3);
		lvavailability.SetBinding(Syncfusion.Maui.ListView.SfListView.ItemsSourceProperty, "AvailabilityList");
		lvavailability.ItemSpacing = new Thickness(0d);
		lvavailability.AutoFitMode = Syncfusion.Maui.ListView.AutoFitMode.Height;
		lvavailability.Margin = new Thickness(0d, 10d);
		lvavailability.AllowSwiping = true;
		lvavailability.SelectionMode = Syncfusion.Maui.ListView.SelectionMode.Multiple;
		lvavailability.SwipeOffset = 360d;
		lvavailability.SwipeThreshold = 30d;
		lvavailability.SwipeEnded += lvavailability_SwipeEnded;
		lvavailability.HeaderTemplate = new DataTemplate(LoadAvailabilityHeaderTemplate);
		lvavailability.ItemTemplate = new DataTemplate(LoadAvailabilityItemTemplate);
		lvavailability.EndSwipeTemplate = new DataTemplate(LoadAvailabilityEndSwipeTemplate);
		formGrid.Children.Add(lvavailability);

		var subjectLayout = new Syncfusion.Maui.Core.SfTextInputLayout();
		Grid.SetRow(subjectLayout, 4);
		subjectLayout.SetBinding(Syncfusion.Maui.Core.SfTextInputLayout.HintProperty,
			((Microsoft.Maui.Controls.Xaml.IMarkupExtension<BindingBase>)new TranslateExtension { Name = "Subject" }).ProvideValue(null!));
		subjectLayout.ContainerType = Syncfusion.Maui.Core.ContainerType.Outlined;
		subjectLayout.SetBinding(Syncfusion.Maui.Core.SfTextInputLayout.ErrorTextProperty,
			((Microsoft.Maui.Controls.Xaml.IMarkupExtension<BindingBase>)new TranslateExtension { Name = "SubjectRequired" }).ProvideValue(null!));
		subjectLayout.SetBinding(Syncfusion.Maui.Core.SfTextInputLayout.HasErrorProperty, "SubjectHasError");
		var subjectEntry = new Entry();
		subjectEntry.SetBinding(Entry.TextProperty, "Subject");
		subjectLayout.Content = subjectEntry;
		formGrid.Children.Add(subjectLayout);

		var commentLabel = new Label { Text = "Commentaire" };
		Grid.SetRow(commentLabel, 5);
		formGrid.Children.Add(commentLabel);

		var bodyBorder = new Border();
		Grid.SetRow(bodyBorder, 6);
		bodyBorder.Style = (Style)Application.Current!.Resources["BorderDashStyle"];
		bodyBorder.Margin = new Thickness(0d, 10d, 0d, 10d);
		txtBody.SetBinding(Editor.TextProperty, "Body");
		bodyBorder.Content = txtBody;
		formGrid.Children.Add(bodyBorder);

		rootLayout.Children.Add(formGrid);
		Content = rootLayout;
	}

	Syncfusion.Maui.Popup.SfPopup tpopup, spopup, apopup;
	Syncfusion.Maui.ListView.SfListView lvconcerned, lvavailability;
	Editor txtBody;
	NewMakeAppointmentPageViewModel ViewModel => (NewMakeAppointmentPageViewModel)BindingContext;
	object LoadConcernedTeachersTemplate() => CreateChildTeachersTemplate().CreateContent();
	object LoadConcernedChildrenTemplate() => CreateChildsSelectionTemplate(CreateCheckedItemTemplate()).CreateContent();
	object LoadAvailabilityPopupTemplate() => LoadDateTimePickerTemplate();
	/// <summary>
	/// Reuses the availability header grid, replacing its text and tap binding, so it depends on
	/// the title being child 0 and the icon child 1.
	/// </summary>
	object LoadConcernedHeaderTemplate()
	{
		var grid = (Grid)CreateAvailabilityHeaderTemplate().CreateContent();
		((Label)grid.Children[0]).Text = "Concernés";
		((Icon)grid.Children[1]).SetBinding(Icon.TappedProperty, nameof(NewMakeAppointmentPageViewModel.OpenConcernedPopupCommand));
		return grid;
	}
	object LoadAvailabilityHeaderTemplate() => CreateAvailabilityHeaderTemplate().CreateContent();
	object LoadConcernedItemTemplate() => CreateTextItemTemplate().CreateContent();
	object LoadAvailabilityItemTemplate() => CreateTextItemTemplate().CreateContent();
	object LoadConcernedEndSwipeTemplate() => CreateSwipeItemTemplate().CreateContent();
	object LoadAvailabilityEndSwipeTemplate() => CreateSwipeItemTemplate().CreateContent();
	DataTemplate CreateTeacherItemTemplate() => CreateCheckedItemTemplate();

	static DataTemplate CreateTextItemTemplate() => new(() =>
	{
		var label = new Label { Margin = new Thickness(10, 5), VerticalOptions = LayoutOptions.Center };
		label.SetBinding(Label.TextProperty, ".");
		return label;
	});

	void SfComboBox_SelectionChanged(object sender, EventArgs e) { if (((Syncfusion.Maui.Inputs.SfComboBox)sender).SelectedItem != null) ViewModel.LoadChildTeachers(); }
	void adtp_SelectionChanged(object sender, EventArgs e) => ViewModel.SelectedAvaibilityDate = ((Syncfusion.Maui.Picker.SfDateTimePicker)sender).SelectedDate;
	/// <summary>
	/// Removes the first equal string; a non-string item becomes null and removes nothing unless
	/// null is stored.
	/// </summary>
	void lvconcerned_SwipeEnded(object sender, Syncfusion.Maui.ListView.SwipeEndedEventArgs e) => ViewModel.ConcernedList.Remove(e.DataItem as string);
	void lvavailability_SwipeEnded(object sender, Syncfusion.Maui.ListView.SwipeEndedEventArgs e) => ViewModel.AvailabilityList.Remove(e.DataItem as string);
}
