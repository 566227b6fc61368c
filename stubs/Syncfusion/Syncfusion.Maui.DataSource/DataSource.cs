// Stand-in for the Syncfusion.Maui.DataSource package (not served here): filters, sorts and groups for real; only the members the app calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.DataSource.Extensions;

namespace Syncfusion.Maui.Data
{
    public class Group
    {
        public object Key { get; init; } = "";
        public Group? Parent { get; init; }
    }
}

namespace Syncfusion.Maui.DataSource.Extensions
{
    public class GroupResult : Syncfusion.Maui.Data.Group
    {
        public List<object> Items { get; } = new();
        public List<GroupResult> SubGroups { get; } = new();
        public int Level { get; init; }
        public bool IsExpanded { get; set; } = true;
        public int Count => Items.Count;
        public override string ToString() => Key?.ToString() ?? "";
    }
}

namespace Syncfusion.Maui.DataSource
{
    public class GroupDescriptor { public string PropertyName { get; set; } = ""; }

    public class SortDescriptor
    {
        public string PropertyName { get; set; } = "";
        public ListSortDirection Direction { get; set; }
    }

    // Source is the list's ItemsSource; DisplayItems are the shown rows (group headers and the records of expanded groups).
    public class DataSource
    {
        List<object> display = new();
        List<GroupResult> groups = new();
        bool dirty = true;
        IEnumerable? source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new();
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new();
        public Predicate<object>? Filter { get; set; }
        public IEnumerable? Source { get => source; set { source = value; dirty = true; } }
        public List<object> DisplayItems { get { Build(); return display; } }
        public List<GroupResult> Groups { get { Build(); return groups; } }
        public event EventHandler? Changed;

        public void RefreshFilter() => Refresh();
        public void Refresh() { dirty = true; Changed?.Invoke(this, EventArgs.Empty); }
        public void Invalidate(bool notify) { dirty = true; if (notify) Changed?.Invoke(this, EventArgs.Empty); }

        void Build()
        {
            if (!dirty) return;
            dirty = false;
            var items = Prop.List(source).Where(i => Filter?.Invoke(i) != false);
            IOrderedEnumerable<object>? sorted = null;
            foreach (var d in SortDescriptors)
            {
                Func<object, object?> key = i => Prop.Read(i, d.PropertyName);
                var desc = d.Direction == ListSortDirection.Descending;
                sorted = sorted is null
                    ? (desc ? items.OrderByDescending(key, Comparer<object?>.Default) : items.OrderBy(key, Comparer<object?>.Default))
                    : (desc ? sorted.ThenByDescending(key, Comparer<object?>.Default) : sorted.ThenBy(key, Comparer<object?>.Default));
            }
            var list = (sorted ?? items).ToList();
            var collapsed = All(groups).Where(g => !g.IsExpanded).Select(g => (g.Level, g.Key)).ToList();
            groups = GroupBy(list, 0, null);
            foreach (var g in All(groups)) g.IsExpanded = !collapsed.Contains((g.Level, g.Key));
            display = new();
            if (GroupDescriptors.Count == 0) display.AddRange(list);
            else Flatten(groups);
        }

        List<GroupResult> GroupBy(List<object> items, int level, Syncfusion.Maui.Data.Group? parent)
        {
            var result = new List<GroupResult>();
            if (level >= GroupDescriptors.Count) return result;
            foreach (var g in items.GroupBy(i => Prop.Read(i, GroupDescriptors[level].PropertyName) ?? ""))
            {
                var r = new GroupResult { Key = g.Key, Parent = parent, Level = level + 1 };
                r.Items.AddRange(g);
                r.SubGroups.AddRange(GroupBy(r.Items, level + 1, r));
                result.Add(r);
            }
            return result;
        }

        static IEnumerable<GroupResult> All(IEnumerable<GroupResult> list) => list.SelectMany(g => All(g.SubGroups).Prepend(g));

        void Flatten(List<GroupResult> list)
        {
            foreach (var g in list)
            {
                display.Add(g);
                if (!g.IsExpanded) continue;
                if (g.SubGroups.Count > 0) Flatten(g.SubGroups); else display.AddRange(g.Items);
            }
        }
    }
}
