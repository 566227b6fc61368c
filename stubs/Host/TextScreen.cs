// Stand-in for the phone's screen and touch: prints the page on top as text and runs typed gestures (tap, hold, swipe, type, flyout, back).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;

namespace Host;

public static class TextScreen
{
    const int FlyoutLayer = 1, PopupLayer = 2, AlertLayer = 3;
    static readonly ConditionalWeakTable<Element, Dictionary<object, (View View, Cell? Cell)>> itemViews = new();
    static readonly MethodInfo? sendLoaded = typeof(VisualElement).GetMethod("SendLoaded", BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes);
    static string? last;

    sealed record Node(string Text, Element? El, int Layer, Action? Run, Element? List, object? Item, Cell? Cell);

    sealed class Screen
    {
        public readonly StringBuilder Out = new();
        public readonly List<Node> Nodes = new();
        public readonly List<object> Fields = new();
        public readonly List<(View Owner, View Content)> Popups = new();
        public int Layer, Top, Toggles;
        public List<string>? Row;
        public Element? List;
        public object? Item;
        public Cell? Cell;

        public void Line(string text) => Out.AppendLine(text);
        public void Open(int layer, string title) { Layer = Top = layer; Fields.Clear(); Line(title); }

        public void Add(string? text, Element? el, Action? run = null)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            if (Row != null) Row.Add(text); else Line(text);
            Nodes.Add(new Node(text, el, Layer, run, List, Item, Cell));
        }

        public void Field(object field, string? hint, string? text)
        {
            Fields.Add(field);
            Add($"[{Fields.Count}] {hint}: {text}", field as Element);
        }
    }

    public static string Render() => HostPlatform.OnUi(() => Build().Out.ToString());

    internal static void Refresh(bool force = false) => HostPlatform.OnUi(() =>
    {
        var text = HostPlatform.Window == null ? last : Build().Out.ToString();
        if (text != null && (force || text != last)) HostPlatform.Print(last = text);
        return 0;
    });

    static Screen Build()
    {
        var s = new Screen();
        var window = HostPlatform.Window;
        var root = window?.Page;
        var top = Top(window);
        if (top != null) Loaded(top);
        var shell = root as Shell;
        s.Line($"==== {Clean(top?.Title is { Length: > 0 } t ? t : shell?.Title)} ====");
        if (top is ContentPage { Content: { } content }) Walk(content, s);
        else if (top is IVisualTreeElement vt and not Shell) foreach (var c in vt.GetVisualChildren()) Walk(c as Element, s);
        if (top?.ToolbarItems.Count > 0)
        {
            s.Row = new();
            foreach (var item in top.ToolbarItems) s.Add($"[ {Clean(item.Text) ?? Icon(item.IconImageSource)} ]", item, ((IMenuItemController)item).Activate);
            s.Line("toolbar: " + string.Join(" ", s.Row));
            s.Row = null;
        }
        if (shell?.CurrentItem is { } shellItem && Shell.GetTabBarIsVisible(top ?? (BindableObject)shell) && shellItem.Items.Count(i => i.IsVisible) > 1)
        {
            s.Row = new();
            foreach (var section in shellItem.Items.Where(i => i.IsVisible))
                s.Add((section == shellItem.CurrentItem ? "*" : "") + $"[ {section.Title} ]", section, () => shellItem.CurrentItem = section);
            s.Line("tabs: " + string.Join(" ", s.Row));
            s.Row = null;
        }
        // As Android's drawer: shut (no longer presented) while the page on top disables the flyout.
        if (shell?.FlyoutIsPresented == true && ((IFlyoutView)shell).FlyoutBehavior == FlyoutBehavior.Disabled) shell.FlyoutIsPresented = false;
        if (shell?.FlyoutIsPresented == true) WalkFlyout(shell, s);
        else if (root is FlyoutPage { IsPresented: true } fp) { s.Open(FlyoutLayer, "---- menu ----"); Walk(fp.Flyout, s); }
        foreach (var popup in s.Popups.ToList()) { s.Open(PopupLayer, "---- popup ----"); Walk(popup.Content, s); }
        foreach (var d in Dialog.Open.ToList())
        {
            s.Open(AlertLayer, $"---- {Clean(d.Title)} ----");
            if (!string.IsNullOrEmpty(d.Message)) s.Line(Clean(d.Message)!);
            if (d.HasField) s.Field(d, d.Placeholder, d.Text);
            s.Row = new();
            foreach (var b in d.Buttons.Where(b => b != null)) s.Add($"[ {b} ]", null, () => d.Done.TrySetResult(b));
            s.Line(string.Join(" ", s.Row));
            s.Row = null;
        }
        return s;
    }

    static Page? Top(Window? window)
    {
        Page? page = window?.Navigation.ModalStack.LastOrDefault() ?? window?.Page;
        while (true)
        {
            HostPlatform.Attach(page);
            switch (page)
            {
                case Shell sh:
                    if (sh.CurrentPage == null && sh.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content) content.GetOrCreateContent();
                    HostPlatform.Attach(sh.CurrentPage);
                    return sh.CurrentPage;
                case NavigationPage np: page = np.CurrentPage; break;
                case TabbedPage tp: page = tp.CurrentPage; break;
                case FlyoutPage fp: page = fp.Detail; break;
                default: return page;
            }
        }
    }

    static void WalkFlyout(Shell shell, Screen s)
    {
        s.Open(FlyoutLayer, "---- menu ----");
        WalkHeader(shell, shell.FlyoutHeader, shell.FlyoutHeaderTemplate, s);
        var cache = itemViews.GetOrCreateValue(shell);
        foreach (var group in ((IShellController)shell).GenerateFlyoutGrouping())
            foreach (var element in group)
            {
                var template = Shell.GetItemTemplate(element) ?? (element is MenuItem ? shell.MenuItemTemplate : shell.ItemTemplate);
                var title = element is BaseShellItem b ? b.Title : (element as MenuItem)?.Text;
                if (template == null) { s.Add("* " + Clean(title), element, () => ((IShellController)shell).OnFlyoutItemSelected(element)); continue; }
                if (!cache.TryGetValue(element, out var made)) cache[element] = made = (Create(shell, template, element).View, null);
                s.Row = new();
                s.List = shell;
                s.Item = element;
                Walk(made.View, s);
                s.Line("* " + string.Join(" | ", s.Row));
                (s.Row, s.List, s.Item) = (null, null, null);
            }
        WalkHeader(shell, shell.FlyoutFooter, shell.FlyoutFooterTemplate, s);
    }

    static void WalkHeader(Shell shell, object? header, DataTemplate? template, Screen s)
    {
        var view = header as View ?? (template != null ? Create(shell, template, header ?? shell.BindingContext).View : null);
        if (view == null) return;
        if (view.Parent == null) view.Parent = shell;
        Walk(view, s);
    }

    static void Loaded(VisualElement e) => sendLoaded?.Invoke(e, null);

    static void Walk(Element? e, Screen s)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        if (e is VisualElement ve) Loaded(ve);
        if (e is View v && PopupContent(v) is var (open, content))
        {
            if (open && content != null) s.Popups.Add((v, content));
            return;
        }
        switch (e)
        {
            case Label l: s.Add(Clean(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(x => x.Text)) : l.Text), l); return;
            case Entry en: s.Field(en, en.Placeholder, en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text); return;
            case InputView iv: s.Field(iv, iv.Placeholder, iv.Text); return;
            case Picker p: s.Field(p, p.Title, p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : ""); return;
            case DatePicker dp: s.Field(dp, "date", dp.Date?.ToString("d")); return;
            case TimePicker tp: s.Field(tp, "time", tp.Time?.ToString()); return;
            case Button b: s.Add($"[ {Clean(b.Text) ?? Icon(b.ImageSource)} ]", b); return;
            case ImageButton ib: s.Add($"[ {Icon(ib.Source) ?? ib.AutomationId} ]", ib); return;
            case Image im: s.Add(Icon(im.Source), im); return;
            case Switch sw: s.Add($"switch {++s.Toggles} {(sw.IsToggled ? "on" : "off")}", sw); return;
            case CheckBox cb: s.Add($"checkbox {++s.Toggles} {(cb.IsChecked ? "[x]" : "[ ]")}", cb); return;
            case RadioButton rb when rb.Content is string text: s.Add($"({(rb.IsChecked ? "x" : " ")}) {text}", rb); return;
            // A web view is not rendered: HTML source is shown with each tag replaced by a space,
            // and a URL source is printed as the address itself.
            case WebView wv: s.Add(Clean(wv.Source is HtmlWebViewSource h ? System.Text.RegularExpressions.Regex.Replace(h.Html ?? "", "<[^>]+>", " ") : (wv.Source as UrlWebViewSource)?.Url), wv); return;
            case ListView lv: Items(lv, lv.ItemsSource, lv.ItemTemplate, s); return;
            case ItemsView items:
                var structured = items as StructuredItemsView;
                WalkHeaderObject(structured?.Header, s);
                if (!Items(items, items.ItemsSource, items.ItemTemplate, s)) WalkHeaderObject(items.EmptyView, s);
                WalkHeaderObject(structured?.Footer, s);
                return;
        }
        if (e is IVisualTreeElement tree)
            foreach (var child in tree.GetVisualChildren()) Walk(child as Element, s);
    }

    static void WalkHeaderObject(object? o, Screen s)
    {
        if (o is View v) Walk(v, s);
        else if (o is string text) s.Add(text, null);
    }

    static bool Items(Element list, IEnumerable? source, DataTemplate? template, Screen s)
    {
        if (source == null) return false;
        var cache = itemViews.GetOrCreateValue(list);
        var grouped = list is GroupableItemsView { IsGrouped: true } || list is ListView { IsGroupingEnabled: true };
        var all = grouped ? source.Cast<object>().SelectMany(g => (g as IEnumerable ?? new[] { g }).Cast<object>()) : source.Cast<object>();
        int n = 0;
        var saved = (s.Row, s.List, s.Item, s.Cell);
        foreach (var item in all)
        {
            if (item == null) continue;
            // A real list scrolls through every item, but here only the first 50 non-null items
            // are printed and given nodes, so gestures cannot reach any later item.
            if (n++ == 50) { s.Line("  ..."); break; }
            if (!cache.TryGetValue(item, out var made)) cache[item] = made = Create(list, template, item);
            (s.Row, s.List, s.Item, s.Cell) = (new List<string>(), list, item, made.Cell);
            Walk(made.View, s);
            var row = string.Join(" | ", s.Row);
            (s.Row, s.List, s.Item, s.Cell) = saved;
            if (s.Row != null) s.Row.Add(row); else s.Line("  * " + row);
        }
        return n > 0;
    }

    static (View View, Cell? Cell) Create(Element list, DataTemplate? template, object? item)
    {
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
        var content = template?.CreateContent();
        var cell = content as Cell;
        if (cell != null) { cell.BindingContext = item; cell.Parent = list; }
        var view = content switch
        {
            View v => v,
            ViewCell vc => vc.View,
            TextCell tc => new Label { Text = $"{tc.Text} {tc.Detail}".Trim() },
            _ => new Label { Text = item?.ToString() },
        };
        view.BindingContext = item;
        if (view.Parent == null) view.Parent = cell ?? list;
        return (view, cell);
    }

    static (bool Open, View? Content)? PopupContent(View v)
    {
        if (v.GetType().GetProperty("IsOpen") is not { PropertyType: var t, DeclaringType: var d } isOpen || t != typeof(bool) || d!.Assembly == typeof(View).Assembly) return null;
        if (!(bool)isOpen.GetValue(v)!) return (false, null);
        var content = v.GetType().GetProperties()
            .Where(p => typeof(View).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
            .OrderBy(p => p.Name == "PopupView" ? 0 : p.DeclaringType!.Assembly == typeof(View).Assembly ? 2 : 1)
            .Select(p => p.GetValue(v) as View).FirstOrDefault(x => x != null);
        if (content is { Parent: null }) content.Parent = v;
        return (true, content);
    }

    static string? Icon(ImageSource? source) => source switch
    {
        FontImageSource { Glyph.Length: > 0 } f => Clean(f.Glyph),
        FileImageSource { File.Length: > 0 } f => $"({Path.GetFileNameWithoutExtension(f.File)})",
        _ => null,
    };

    static string? Clean(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var b = new StringBuilder();
        foreach (var c in text.Trim().ReplaceLineEndings(" / "))
            if (c >= '\uE000' && c <= '\uF8FF') b.Append($"({(int)c:x})"); else b.Append(c);
        return b.ToString();
    }

    public static async Task<bool> ExecuteAsync(string command)
    {
        var line = command.Trim();
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var arg = space < 0 ? "" : line[(space + 1)..].Trim();
        bool ok;
        switch (verb)
        {
            case "tap" or "hold" or "swipe": ok = HostPlatform.OnUi(() => Gesture(verb, arg)); break;
            case "type": ok = HostPlatform.OnUi(() => TypeText(arg)); break;
            case "flyout": ok = HostPlatform.OnUi(ToggleFlyout); break;
            case "back": ok = HostPlatform.OnUi(Back); break;
            case "quit": return true;
            default:
                if (HostPlatform.FindCommand(verb) is not { } run) return false;
                await HostPlatform.InvokeAsync(() => run(arg));
                ok = true;
                break;
        }
        await HostPlatform.Ui!.WaitIdleAsync(TimeSpan.FromSeconds(5));
        Refresh();
        return ok;
    }

    static bool Gesture(string verb, string text)
    {
        var s = Build();
        // A finger hits a point on the glass, but here the target is the first node on the top
        // layer whose text contains the typed words, ignoring case, so a repeated label always
        // resolves to its earliest occurrence.
        var node = s.Nodes.FirstOrDefault(n => n.Layer == s.Top && n.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
        if (node == null) return false;
        // An icon with no command of its own on a tappable panel (a revealed swipe item): the finger presses the panel around it.
        if (verb == "tap" && node.El is ImageButton { Command: null, Parent: View panel } && panel.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) node = node with { El = panel };
        if (verb == "tap" && node.Run != null) { node.Run(); return true; }
        if (verb == "tap")
            switch (node.El)
            {
                case IButton b when node.El is VisualElement { IsEnabled: true }: b.Pressed(); b.Released(); b.Clicked(); return true;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return true;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return true;
                case RadioButton rb: rb.IsChecked = true; return true;
                // On a phone, tapping a picker opens its chooser and tapping a text field shows
                // the keyboard; here the tap only gives focus, and values go in through the type
                // command.
                case InputView or Picker or DatePicker or TimePicker: ((VisualElement)node.El).Focus(); return true;
            }
        Element? child = null;
        object? item = null;
        for (var e = node.El; e != null; child = e, e = e.Parent)
        {
            if (child != null && child.BindingContext != e.BindingContext) item = child.BindingContext;
            if (e is VisualElement { IsEnabled: false }) { HostPlatform.Print("(disabled)"); return true; }
            if (verb == "tap" && e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
            {
                var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)!;
                sendTapped.Invoke(tap, sendTapped.GetParameters().Length == 1 ? [v] : [v, null]);
                return true;
            }
            if (verb == "hold" && e is View hv)
                foreach (var behavior in hv.Behaviors)
                    if (behavior.GetType().GetProperty("LongPressCommand")?.GetValue(behavior) is ICommand cmd)
                    {
                        var parameter = behavior.GetType().GetProperty("LongPressCommandParameter")?.GetValue(behavior);
                        if (cmd.CanExecute(parameter)) cmd.Execute(parameter);
                        return true;
                    }
            if (Duck(e, char.ToUpperInvariant(verb[0]) + verb[1..], item) || Duck(e, char.ToUpperInvariant(verb[0]) + verb[1..], child?.BindingContext)) return true;
            if (verb == "tap" && e == node.List && node.Item != null && Select(e, node.Item, node.Cell)) return true;
            if (e is Page) break;
        }
        return false;
    }

    static bool Duck(Element e, string name, object? item)
    {
        var method = e.GetType().GetMethod(name, [typeof(object)]) ?? e.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
            .FirstOrDefault(m => m.Name == name && m.GetParameters() is [{ ParameterType: var p }] && p == typeof(object));
        return method?.ReturnType == typeof(bool) && (bool)method.Invoke(e, [item])!;
    }

    static bool Select(Element list, object item, Cell? cell)
    {
        switch (list)
        {
            case Shell shell: ((IShellController)shell).OnFlyoutItemSelected((Element)item); return true;
            case ListView lv:
                var index = lv.ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
                if (cell != null) lv.NotifyRowTapped(index, cell); else lv.SelectedItem = item;
                return true;
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } m:
                if (!m.SelectedItems.Remove(item)) m.SelectedItems.Add(item);
                return true;
            case SelectableItemsView { SelectionMode: SelectionMode.Single } one: one.SelectedItem = item; return true;
        }
        return false;
    }

    static bool TypeText(string arg)
    {
        var space = arg.IndexOf(' ');
        var key = space < 0 ? arg : arg[..space];
        var text = space < 0 ? "" : arg[(space + 1)..];
        var fields = Build().Fields;
        var field = int.TryParse(key, out var n) && n >= 1 && n <= fields.Count ? fields[n - 1]
            : fields.FirstOrDefault(f => (f switch { InputView i => i.Placeholder, Picker p => p.Title, Dialog d => d.Placeholder, _ => null })?.Contains(key, StringComparison.OrdinalIgnoreCase) == true);
        switch (field)
        {
            case Dialog d: d.Text = text; break;
            case Entry en: en.Text = text; en.SendCompleted(); break;
            case Editor ed: ed.Text = text; ed.SendCompleted(); break;
            case SearchBar sb: sb.Text = text; ((ISearchBarController)sb).OnSearchButtonPressed(); break;
            case InputView iv: iv.Text = text; break;
            case Picker p:
                // Instead of scrolling a chooser, the first item containing the typed text,
                // ignoring case, is picked; with no match the selection stays as it was and the
                // command fails.
                var index = p.Items.ToList().FindIndex(i => i.Contains(text, StringComparison.OrdinalIgnoreCase));
                if (index < 0) return false;
                p.SelectedIndex = index;
                break;
            // Dates and times are parsed from typed text in the current culture rather than chosen
            // in a calendar or clock dialog, and text that does not parse throws.
            case DatePicker dp: dp.Date = DateTime.Parse(text, CultureInfo.CurrentCulture); break;
            case TimePicker tp: tp.Time = TimeSpan.Parse(text, CultureInfo.CurrentCulture); break;
            default: return false;
        }
        return true;
    }

    static bool ToggleFlyout()
    {
        switch (HostPlatform.Window?.Page)
        {
            case Shell shell: shell.FlyoutIsPresented = !shell.FlyoutIsPresented; return true;
            case FlyoutPage fp: fp.IsPresented = !fp.IsPresented; return true;
        }
        return false;
    }

    static bool Back()
    {
        if (Dialog.Open.LastOrDefault() is { } d) { d.Done.TrySetResult(d.CancelButton); return true; }
        var s = Build();
        if (s.Popups.Count > 0 && s.Popups[^1].Owner is var popup) { popup.GetType().GetProperty("IsOpen")!.SetValue(popup, false); return true; }
        if (s.Top == FlyoutLayer) return ToggleFlyout();
        if (HostPlatform.Window is IWindow w && w.BackButtonClicked()) return true;
        // Where Android would leave the app once nothing handles back, this host only prints a
        // note and keeps running.
        HostPlatform.Print("(back: nothing to go back to)");
        return true;
    }
}
