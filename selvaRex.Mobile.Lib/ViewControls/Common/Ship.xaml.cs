/*
 * A Grid-based card shows a title, subtitle, picture and avatar name through bindable properties,
 * recolors itself when selected and passes taps on to a bound command. The constructor stores the
 * background fill and label colors that the XAML sets up. The selection callback then switches
 * between the shared selected brushes and those stored values. A tap sends the nullable Key to the
 * command, first through CanExecute and then through Execute.
 */
using selvaRex.Mobile.Lib.Helpers;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Platform;
using Syncfusion.Maui.Core;
using System.Windows.Input;
namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class Ship : Grid
{
    /// <summary>
    /// Stored once at construction so that deselecting can put back whatever the XAML defined, not
    /// a hard-coded color.
    /// </summary>
    Microsoft.Maui.Controls.Brush defaultBG;
    Color defaultTitleColor;
    Color defaultSubTitleColor;

    public Ship()
    {
        InitializeComponent();

        // This has to come after InitializeComponent, because BG and the labels are only created
        // there.
        defaultBG = BG.Fill;
        defaultTitleColor = LblTitle.TextColor;
        defaultSubTitleColor = LblSubTitle.TextColor;
        this.IsVisible = true;
    }

    /// <summary>
    /// The default is false, so a new card keeps its XAML colors until it is selected, and the
    /// callback runs only when the value actually changes.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
    BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(Ship), false, Microsoft.Maui.Controls.BindingMode.OneWay, propertyChanged: OnIsSelectedChanged);
    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }
    static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var ship = (Ship)bindable;
        if ((bool)newValue == true)
        {
            // On selection the selected style is applied, then the fill and text colors are set
            // directly from the shared brushes.
            ship.BG.Style = Styles.PhotoSelectedBackgroundStyle;
            // The ?. operator means a missing shared brush gives a null color instead of throwing.
            ship.BG.Fill = Styles.ShipSelectedBackgroundBrush?.Color;
            ship.LblTitle.TextColor = Styles.ShipSelectedTextBrush?.Color;
            ship.LblSubTitle.TextColor = Styles.ShipSelectedTextBrush?.Color;
        }
        else
        {
            // Deselecting puts back the three stored values, so a card that toggles repeatedly
            // always returns to its starting look.
            ship.BG.Fill = ship.defaultBG;
            ship.LblTitle.TextColor = ship.defaultTitleColor;
            ship.LblSubTitle.TextColor = ship.defaultSubTitleColor;
        }
    }

    public static readonly BindableProperty IsRunningProperty =
        BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(Ship), false, Microsoft.Maui.Controls.BindingMode.TwoWay);
    public bool IsRunning
    {
        get { return (bool)GetValue(IsRunningProperty); }
        set { SetValue(IsRunningProperty, value); }
    }

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(Ship), string.Empty, Microsoft.Maui.Controls.BindingMode.TwoWay);
    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }
    public static readonly BindableProperty SubTitleProperty =
        BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(Ship), string.Empty, Microsoft.Maui.Controls.BindingMode.TwoWay);
    public string SubTitle
    {
        get { return (string)GetValue(SubTitleProperty); }
        set { SetValue(SubTitleProperty, value); }
    }
    public static readonly BindableProperty PictureProperty =
        BindableProperty.Create(nameof(Picture), typeof(ImageSource), typeof(Ship), null, Microsoft.Maui.Controls.BindingMode.OneWay);
    public ImageSource Picture
    {
        get { return (ImageSource)GetValue(PictureProperty); }
        set { SetValue(PictureProperty, value); }
    }
    public static readonly BindableProperty AvatarNameProperty =
        BindableProperty.Create(nameof(AvatarName), typeof(string), typeof(Ship), string.Empty, Microsoft.Maui.Controls.BindingMode.TwoWay);
    public string AvatarName
    {
        get { return (string)GetValue(AvatarNameProperty); }
        set { SetValue(AvatarNameProperty, value); }
    }

    /// <summary>
    /// The default is null, and the card passes this value unchanged as its command parameter.
    /// </summary>
    public static readonly BindableProperty KeyProperty =
        BindableProperty.Create(nameof(Key), typeof(Guid?), typeof(Ship), null, Microsoft.Maui.Controls.BindingMode.OneWay);
    public Guid? Key
    {
        get { return ((Guid?)GetValue(KeyProperty)); }
        set { SetValue(KeyProperty, value); }
    }
    public static readonly BindableProperty CommandProperty =
    BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Ship), null, Microsoft.Maui.Controls.BindingMode.TwoWay);
    public ICommand Command
    {
        get { return (ICommand)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }
    /// <summary>
    /// Nothing happens when no command is bound or when CanExecute(Key) returns false. The same
    /// Key, even when it is null, is used for both the check and the execution.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (Command != null)
        {
            if (Command.CanExecute(Key))
                Command.Execute(Key);
        }
    }
    
}
