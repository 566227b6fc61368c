// Stand-in for the Syncfusion.Maui.DataForm package (not served here): only the members the app calls.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.DataForm;

public enum DataFormLayoutType { Default, TextInputLayout }
public enum DataFormValidationMode { LostFocus, PropertyChanged, Explicit, Manual }
public enum TextInputLayoutContainerType { Filled, Outlined, None }

[AttributeUsage(AttributeTargets.Property)]
public class DataFormDisplayOptionsAttribute : Attribute
{
    public int ColumnSpan { get; set; }
}

public class TextInputLayoutSettings
{
    public TextInputLayoutContainerType ContainerType { get; set; }
    public bool ShowHelperText { get; set; }
}

// The editor of one property: an Entry bound two-way to it, and its validation message.
public class DataFormTextItem : VerticalStackLayout
{
    public Entry Editor { get; } = new();
    public Label Error { get; } = new() { IsVisible = false };
    public string FieldName { get; init; } = "";
    public int CursorPosition { get => Editor.CursorPosition; set => Editor.CursorPosition = value; }
    public DataFormTextItem() { Children.Add(Editor); Children.Add(Error); }
}

// One DataFormTextItem per public read/write property of DataObject ([Display(AutoGenerateField = false)] skipped);
// Validate runs the DataAnnotations attributes.
public class SfDataForm : ContentView
{
    public static readonly BindableProperty DataObjectProperty = Prop.Create<SfDataForm, object>(nameof(DataObject), changed: v => v.Build());
    public object DataObject { get => GetValue(DataObjectProperty); set => SetValue(DataObjectProperty, value); }
    public DataFormLayoutType LayoutType { get; set; }
    public DataFormValidationMode ValidationMode { get; set; }
    public TextInputLayoutSettings? TextInputLayoutSettings { get; set; }

    readonly List<DataFormTextItem> items = new();

    void Build()
    {
        items.Clear();
        var layout = new VerticalStackLayout();
        foreach (var p in DataObject?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? [])
        {
            var display = p.GetCustomAttribute<DisplayAttribute>();
            // Each kept property gets a text Entry whatever its type, whereas the real form picks
            // an editor by type, such as a date picker for DateTime.
            if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || display?.GetAutoGenerateField() == false) continue;
            var item = new DataFormTextItem { FieldName = p.Name };
            item.Editor.Placeholder = display?.GetPrompt() ?? display?.GetName() ?? p.Name;
            item.Editor.IsPassword = p.GetCustomAttribute<DataTypeAttribute>()?.DataType == DataType.Password;
            item.Editor.SetBinding(Entry.TextProperty, new Binding(p.Name, BindingMode.TwoWay, source: DataObject));
            item.Editor.Focused += (s, e) => OnItemFocused(item);
            // Messages update live only in PropertyChanged mode; in the other modes nothing is
            // validated here until Validate is called.
            if (ValidationMode == DataFormValidationMode.PropertyChanged) item.Editor.TextChanged += (s, e) => Validate(p.Name);
            items.Add(item);
            layout.Children.Add(item);
        }
        Content = layout;
    }

    // Raised with the focused item as sender.
    public new event EventHandler<FocusEventArgs>? Focused;
    void OnItemFocused(DataFormTextItem item) => Focused?.Invoke(item, new FocusEventArgs(item, true));

    /// <summary>
    /// This does nothing here, because the two-way bindings already write each edit into DataObject
    /// as it is typed.
    /// </summary>
    public void Commit() { }

    public bool Validate() => Validate(null);

    bool Validate(string? only)
    {
        if (DataObject is null) return true;
        var results = new List<ValidationResult>();
        var ok = Validator.TryValidateObject(DataObject, new ValidationContext(DataObject), results, true);
        foreach (var item in items.Where(i => only is null || i.FieldName == only))
        {
            var message = results.FirstOrDefault(r => r.MemberNames.Contains(item.FieldName))?.ErrorMessage;
            item.Error.Text = message;
            item.Error.IsVisible = message is not null;
        }
        return ok;
    }
}
