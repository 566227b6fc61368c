/*
 * A Border control that shows or hides its shortcut entries through six boolean bindable
 * properties. Each property's change callback forwards the new value to a private view model,
 * which is also the control's BindingContext, so the XAML bindings follow it. The view model is
 * created in the constructor and initialized asynchronously when the control raises Loaded. All
 * six properties default to true and bind one-way.
 */
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.ViewControls.Common;

#pragma warning disable XAOBS001

public partial class ShortcutBar : Border
{
    /// <summary>
    /// The control creates this view model and sets it as the BindingContext, so the XAML binds to
    /// it rather than to the control itself.
    /// </summary>
    private readonly ShortcutBarViewModel viewModel;

    public ShortcutBar()
    {
        InitializeComponent();
        viewModel = new ShortcutBarViewModel();
        BindingContext = viewModel;
        // The async lambda is an event handler, so an exception from Initialize is raised there
        // and not in the constructor.
        Loaded += async (s, e) => await viewModel.Initialize();
    }

    #region Public properties

    /// <summary>
    /// Because the default is true, each shortcut shows unless a consumer sets the property to
    /// false. MAUI calls propertyChanged only when the value changes, so the default alone is never
    /// forwarded to the view model.
    /// </summary>
    public static readonly BindableProperty ContactVisibleProperty = BindableProperty.Create(
        propertyName: nameof(ContactVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetContactVisible);

    public bool ContactVisible
    {
        get => (bool)GetValue(ContactVisibleProperty);
        // Going through SetValue lets bindings and the change callback both see the new value.
        set => SetValue(ContactVisibleProperty, value);
    }

    /// <summary>
    /// The cast to bool is valid because the property's returnType is bool. The null-conditionals
    /// skip the call when the bindable is not a ShortcutBar or viewModel has not been assigned yet.
    /// </summary>
    private static void SetContactVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetContactVisible((bool)newValue);
    }

    /// <summary>
    /// Same pattern as ContactVisible: a change goes through SetMenuVisible to the view model's
    /// matching setter.
    /// </summary>
    public static readonly BindableProperty MenuVisibleProperty = BindableProperty.Create(
        propertyName: nameof(MenuVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetMenuVisible);

    public bool MenuVisible
    {
        get => (bool)GetValue(MenuVisibleProperty);
        set => SetValue(MenuVisibleProperty, value);
    }

    private static void SetMenuVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetMenuVisible((bool)newValue);
    }

    public static readonly BindableProperty NewsVisibleProperty = BindableProperty.Create(
        propertyName: nameof(NewsVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetNewsVisible);

    public bool NewsVisible
    {
        get => (bool)GetValue(NewsVisibleProperty);
        set => SetValue(NewsVisibleProperty, value);
    }

    private static void SetNewsVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetNewsVisible((bool)newValue);
    }

    public static readonly BindableProperty LinksVisibleProperty = BindableProperty.Create(
        propertyName: nameof(LinksVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetLinksVisible);

    public bool LinksVisible
    {
        get => (bool)GetValue(LinksVisibleProperty);
        set => SetValue(LinksVisibleProperty, value);
    }

    private static void SetLinksVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetLinksVisible((bool)newValue);
    }

    public static readonly BindableProperty SettingsVisibleProperty = BindableProperty.Create(
        propertyName: nameof(SettingsVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetSettingsVisible);

    public bool SettingsVisible
    {
        get => (bool)GetValue(SettingsVisibleProperty);
        set => SetValue(SettingsVisibleProperty, value);
    }

    private static void SetSettingsVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetSettingsVisible((bool)newValue);
    }

    /// <summary>
    /// The last of the six properties, wired the same way to the view model's SetAboutVisible.
    /// </summary>
    public static readonly BindableProperty AboutVisibleProperty = BindableProperty.Create(
        propertyName: nameof(AboutVisible), returnType: typeof(bool), declaringType: typeof(ShortcutBar),
        defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetAboutVisible);

    public bool AboutVisible
    {
        get => (bool)GetValue(AboutVisibleProperty);
        set => SetValue(AboutVisibleProperty, value);
    }

    private static void SetAboutVisible(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ShortcutBar)?.viewModel?.SetAboutVisible((bool)newValue);
    }

    #endregion
}
