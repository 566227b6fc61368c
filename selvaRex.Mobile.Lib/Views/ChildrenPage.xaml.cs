/*
 * Builds the children list's item template in code. The constructor gives childrenView a
 * DataTemplate whose factory builds a new card tree each time the list creates an item. Each card
 * binds to an item that exposes Index and Student. Index sets the indicator color through
 * IndexColorConverter, and Student fills the avatar, the names and a column of caption/value
 * fields. Visibility of optional rows is read from CltSettings when each card is built, not bound.
 */
using selvaRex.Mobile.Lib.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace selvaRex.Mobile.Lib.Views;

public partial class ChildrenPage : ContentPage
{
	public ChildrenPage()
	{
		InitializeComponent();
		// InitializeComponent has to run first so that childrenView exists. One
		// StudentCardTemplate instance is shared, and its LoadDataTemplate delegate is invoked for
		// every item the list realizes.
		childrenView.ItemTemplate = new DataTemplate(new StudentCardTemplate().LoadDataTemplate);
	}

	private sealed partial class StudentCardTemplate
	{
		internal object LoadDataTemplate()
		{
			// The card sits in row 0. Row 1 is a fixed 10-unit spacer that separates consecutive
			// cards.
			var rootGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(new GridLength(10))
				}
			};

			var card = new Syncfusion.Maui.Cards.SfCardView
			{
				Margin = new Thickness(5),
				Padding = new Thickness(5),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The path is relative to the item's binding context, so each item must expose an
			// Index property for the converter.
			card.SetBinding(Syncfusion.Maui.Cards.SfCardView.IndicatorColorProperty, new Binding("Index", converter: new IndexColorConverter()));

			var cardGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star)
				}
			};

			// The first column is 160 wide to hold the 120-wide avatar with room to spare. The
			// star column takes the remaining width for the names.
			var headerGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(new GridLength(160)),
					new ColumnDefinition(GridLength.Star)
				}
			};

			var avatar = new Syncfusion.Maui.Core.SfAvatarView
			{
				VerticalOptions = LayoutOptions.Center
			};
			avatar.SetDynamicResource(VisualElement.StyleProperty, "AvatarPhotoStyle");
			avatar.SetBinding(Syncfusion.Maui.Core.SfAvatarView.AvatarNameProperty, "Student.FirstName");
			avatar.SetBinding(Syncfusion.Maui.Core.SfAvatarView.ContentTypeProperty, "Student.ContentType");
			avatar.SetBinding(Syncfusion.Maui.Core.SfAvatarView.ImageSourceProperty, "Student.Picture");
			avatar.HeightRequest = 120;
			avatar.WidthRequest = 120;
			avatar.AvatarShape = Syncfusion.Maui.Core.AvatarShape.Custom;
			avatar.CornerRadius = new CornerRadius(80);
			avatar.FontSize = 46;
			avatar.FontAttributes = FontAttributes.Bold;
			headerGrid.Children.Add(avatar);

			var namesLayout = new VerticalStackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 200
			};
			// Moves the names into the star column beside the avatar.
			Grid.SetColumn(namesLayout, 1);

			var fullNameLabel = new Label();
			fullNameLabel.SetBinding(Label.TextProperty, "Student.FullName");
			fullNameLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleStyle");
			fullNameLabel.LineBreakMode = LineBreakMode.WordWrap;
			fullNameLabel.HorizontalOptions = LayoutOptions.Center;
			fullNameLabel.HorizontalTextAlignment = TextAlignment.Center;
			namesLayout.Children.Add(fullNameLabel);

			var arabicNameLabel = new Label();
			arabicNameLabel.SetBinding(Label.TextProperty, "Student.ArabicFullName");
			arabicNameLabel.SetDynamicResource(VisualElement.StyleProperty, "TitleStyle");
			arabicNameLabel.LineBreakMode = LineBreakMode.WordWrap;
			arabicNameLabel.HorizontalOptions = LayoutOptions.Center;
			arabicNameLabel.HorizontalTextAlignment = TextAlignment.Center;
			// This reads the setting once per card build and does not bind it, so a later change
			// only affects cards created afterwards.
			arabicNameLabel.IsVisible = CltSettings.ShowArabicName;
			namesLayout.Children.Add(arabicNameLabel);

			headerGrid.Children.Add(namesLayout);
			cardGrid.Children.Add(headerGrid);

			var detailsLayout = new VerticalStackLayout
			{
				Margin = new Thickness(0, 25, 0, 0),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The details go into the second auto-sized row, below the header.
			Grid.SetRow(detailsLayout, 1);

			// Renders day/month/year, so 5 March 2012 shows as 05/03/2012.
			detailsLayout.Children.Add(CreateField("BirthDate", new Binding("Student.BirthDate", stringFormat: "{0:dd/MM/yyyy}")));

			var matriculeField = CreateField("Matricule", new Binding("Student.Matricule"));
			matriculeField.IsVisible = CltSettings.ShowStudentMatricule;
			detailsLayout.Children.Add(matriculeField);

			detailsLayout.Children.Add(CreateField("MassarCode", new Binding("Student.MassarCode")));

			detailsLayout.Children.Add(CreateField("Class", new Binding("Student.Classe")));

			var niveauField = CreateField("Niveau", new Binding("Student.Niveau.Label"));
			niveauField.IsVisible = CltSettings.ShowStudentNiveau;
			detailsLayout.Children.Add(niveauField);

			var extraDataLayout = new VerticalStackLayout();
			// BindableLayout creates one child per element of Student.ExtraData, using
			// ExtraDataTemplate. An empty collection produces no children.
			extraDataLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Student.ExtraData");
			BindableLayout.SetItemTemplate(extraDataLayout, new DataTemplate(new ExtraDataTemplate().LoadDataTemplate));
			detailsLayout.Children.Add(extraDataLayout);

			cardGrid.Children.Add(detailsLayout);
			card.Content = cardGrid;
			rootGrid.Children.Add(card);

			return rootGrid;
		}

		private static VerticalStackLayout CreateField(string caption, BindingBase valueBinding)
		{
			var nameLabel = new Label();
			// The caption text comes from a translation binding built by Translate, not from the
			// literal key.
			nameLabel.SetBinding(Label.TextProperty, Translate(caption));
			nameLabel.SetDynamicResource(VisualElement.StyleProperty, "FieldNameStyle");

			var valueLabel = new Label();
			valueLabel.SetBinding(Label.TextProperty, valueBinding);
			valueLabel.SetDynamicResource(VisualElement.StyleProperty, "FieldValueStyle");

			return new VerticalStackLayout
			{
				Margin = new Thickness(0, 0, 0, 5),
				Children = { nameLabel, valueLabel }
			};
		}

		/// <summary>
		/// Casting to the typed markup-extension interface makes ProvideValue return a BindingBase
		/// directly, which SetBinding can consume.
		/// </summary>
		private static BindingBase Translate(string name) =>
			((IMarkupExtension<BindingBase>)new TranslateExtension { Name = name }).ProvideValue(null);
	}
}
