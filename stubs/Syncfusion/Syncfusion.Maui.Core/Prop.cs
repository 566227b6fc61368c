// Stand-in helpers shared by the Syncfusion stand-ins (not part of the package's surface).
using System.Collections;
using System.Reflection;

namespace Syncfusion.Maui.Core.Internals;

public static class Prop
{
    public static BindableProperty Create<TOwner, T>(string name, T defaultValue = default!, BindingMode mode = BindingMode.OneWay, Action<TOwner>? changed = null) where TOwner : BindableObject
        => BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode,
            propertyChanged: changed is null ? null : (b, o, n) => changed((TOwner)b));

    // Reads a property path ("Name", "Category.Name", "." for the item itself).
    public static object? Read(object? item, string? path)
    {
        if (string.IsNullOrEmpty(path) || path == ".") return item;
        foreach (var part in path.Split('.'))
        {
            if (item is null) return null;
            var p = item.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
            item = p?.GetValue(item);
        }
        return item;
    }

    public static string Text(object? item, string? path) => Read(item, path)?.ToString() ?? "";

    // Makes a view from a template (a DataTemplateSelector picks one for the item).
    public static View? Make(DataTemplate? template, object? item, BindableObject container, bool setContext = true)
    {
        if (template is DataTemplateSelector s) template = s.SelectTemplate(item, container);
        var view = template?.CreateContent() switch { ViewCell c => c.View, View v => v, _ => null };
        if (view is not null && setContext) view.BindingContext = item;
        return view;
    }

    // Runs a change handler on each collection change of an IEnumerable property.
    public static void Watch(object? oldValue, object? newValue, System.Collections.Specialized.NotifyCollectionChangedEventHandler handler)
    {
        if (oldValue is System.Collections.Specialized.INotifyCollectionChanged o) o.CollectionChanged -= handler;
        if (newValue is System.Collections.Specialized.INotifyCollectionChanged n) n.CollectionChanged += handler;
    }

    public static List<object> List(IEnumerable? items) => items?.Cast<object>().ToList() ?? new();
}
