// Stand-in for the Syncfusion.Maui.ListView package (not served here): only the members the app calls.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.DataSource.Extensions;
using Syncfusion.Maui.GridCommon.ScrollAxis;
using DS = Syncfusion.Maui.DataSource.DataSource;

namespace Syncfusion.Maui.GridCommon.ScrollAxis
{
    public class ScrollChangedEventArgs : EventArgs { }

    public class ScrollAxisBase
    {
        public int LastBodyVisibleLineIndex { get; internal set; } = -1;
        public event EventHandler<ScrollChangedEventArgs>? Changed;
        internal void Raise() => Changed?.Invoke(this, new ScrollChangedEventArgs());
    }
}

namespace Syncfusion.Maui.ListView.Helpers
{
    public class VisualContainer
    {
        public ScrollAxisBase ScrollRows { get; } = new();
    }

    public static class SfListViewHelper
    {
        public static VisualContainer GetVisualContainer(SfListView listView) => listView.VisualContainer;
    }
}

namespace Syncfusion.Maui.ListView
{
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum LoadMoreOption { None, Manual, Auto, AutoOnScroll }
    public enum ItemType { Record, GroupHeader, Header, Footer, LoadMore }

    public class ItemTappedEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
        public ItemType ItemType { get; init; }
    }
    public class SwipingEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
        public double Offset { get; init; }
        public bool Cancel { get; set; }
    }
    public class SwipeEndedEventArgs : EventArgs
    {
        public object? DataItem { get; init; }
        public double Offset { get; init; }
    }
    public class GroupExpandCollapseChangingEventArgs : EventArgs
    {
        public List<GroupResult> Groups { get; init; } = new();
        public bool Cancel { get; set; }
    }
    public class ListViewLayout { public int SpanCount { get; set; } = 1; }

    // A vertical layout made of HeaderTemplate, one view per DataSource.DisplayItems row (GroupHeaderTemplate for groups, ItemTemplate for records), FooterTemplate; EmptyView when there are no rows.
    public class SfListView : ContentView, IHostGestures, IHostScroll
    {
        public static readonly BindableProperty ItemsSourceProperty = Prop.Create<SfListView, IEnumerable>(nameof(ItemsSource), changed: v => v.SourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = Prop.Create<SfListView, DataTemplate>(nameof(ItemTemplate), changed: v => v.Invalidate());
        public static readonly BindableProperty HeaderTemplateProperty = Prop.Create<SfListView, DataTemplate>(nameof(HeaderTemplate), changed: v => v.Invalidate());
        public static readonly BindableProperty FooterTemplateProperty = Prop.Create<SfListView, DataTemplate>(nameof(FooterTemplate), changed: v => v.Invalidate());
        public static readonly BindableProperty GroupHeaderTemplateProperty = Prop.Create<SfListView, DataTemplate>(nameof(GroupHeaderTemplate), changed: v => v.Invalidate());
        public static readonly BindableProperty EmptyViewProperty = Prop.Create<SfListView, object>(nameof(EmptyView), changed: v => v.Invalidate());
        public static readonly BindableProperty DataSourceProperty = Prop.Create<SfListView, DS>(nameof(DataSource), changed: v => v.SourceChanged());
        public static readonly BindableProperty AutoFitModeProperty = Prop.Create<SfListView, AutoFitMode>(nameof(AutoFitMode));
        public static readonly BindableProperty ItemSpacingProperty = Prop.Create<SfListView, Thickness>(nameof(ItemSpacing));
        public static readonly BindableProperty SelectionModeProperty = Prop.Create<SfListView, SelectionMode>(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundProperty = Prop.Create<SfListView, Brush>(nameof(SelectionBackground));
        public static readonly BindableProperty IsStickyGroupHeaderProperty = Prop.Create<SfListView, bool>(nameof(IsStickyGroupHeader));
        public static readonly BindableProperty LoadMoreCommandProperty = Prop.Create<SfListView, ICommand>(nameof(LoadMoreCommand));
        public static readonly BindableProperty LoadMoreCommandParameterProperty = Prop.Create<SfListView, object>(nameof(LoadMoreCommandParameter));
        public static readonly BindableProperty TapCommandProperty = Prop.Create<SfListView, ICommand>(nameof(TapCommand));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DS DataSource { get => (DS)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Brush SelectionBackground { get => (Brush)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
        public bool IsStickyGroupHeader { get => (bool)GetValue(IsStickyGroupHeaderProperty); set => SetValue(IsStickyGroupHeaderProperty, value); }
        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
        public object LoadMoreCommandParameter { get => GetValue(LoadMoreCommandParameterProperty); set => SetValue(LoadMoreCommandParameterProperty, value); }
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }

        public DataTemplate? EndSwipeTemplate { get; set; }
        public bool AllowSwiping { get; set; }
        /// <summary>
        /// ItemSize, GroupHeaderSize, AutoFitMode, ItemSpacing, the sticky header, footer and group
        /// header flags and Layout.SpanCount are only stored here: rows take their own heights in a
        /// single column.
        /// </summary>
        public double ItemSize { get; set; }
        public double GroupHeaderSize { get; set; }
        public bool IsStickyHeader { get; set; }
        public bool IsStickyFooter { get; set; }
        public bool IsScrollingEnabled { get; set; } = true;
        public ScrollBarVisibility ScrollBarVisibility { get; set; }
        public LoadMoreOption LoadMoreOption { get; set; }
        public double SwipeOffset { get; set; }
        public double SwipeThreshold { get; set; }
        public new ListViewLayout Layout { get; set; } = new();

        public event EventHandler<ItemTappedEventArgs>? ItemTapped;
        public event EventHandler<SwipingEventArgs>? Swiping;
        public event EventHandler<SwipeEndedEventArgs>? SwipeEnded;
        public event EventHandler<GroupExpandCollapseChangingEventArgs>? GroupExpanding;
        public event EventHandler<GroupExpandCollapseChangingEventArgs>? GroupCollapsing;

        internal Helpers.VisualContainer VisualContainer { get; } = new();
        readonly VerticalStackLayout rows = new();
        IEnumerable? watched;
        DS? source;
        object? swiped;
        bool pending;

        public SfListView()
        {
            Content = rows;
            DataSource = new DS();
        }

        public void RefreshView() { DataSource?.Invalidate(false); Invalidate(); }
        public void ExpandGroup(GroupResult group) => SetExpanded(group, true);
        public void CollapseGroup(GroupResult group) => SetExpanded(group, false);

        void SetExpanded(GroupResult group, bool expanded)
        {
            var g = DataSource.Groups.FirstOrDefault(x => Equals(x.Key, group?.Key)) ?? group;
            if (g is null || g.IsExpanded == expanded) return;
            g.IsExpanded = expanded;
            RefreshView();
        }

        void SourceChanged()
        {
            Prop.Watch(watched, ItemsSource, OnCollectionChanged);
            watched = ItemsSource;
            if (source is not null) source.Changed -= OnSourceChanged;
            source = DataSource;
            if (source is not null) { source.Changed += OnSourceChanged; source.Source = ItemsSource; }
            Invalidate();
        }

        void OnCollectionChanged(object? s, NotifyCollectionChangedEventArgs e) => RefreshView();
        void OnSourceChanged(object? s, EventArgs e) => Invalidate();

        // Rows are rebuilt once per dispatcher turn, however many changes came in.
        void Invalidate()
        {
            IDispatcher? dispatcher;
            try { dispatcher = Dispatcher; } catch (InvalidOperationException) { dispatcher = null; }
            if (dispatcher is null) { Render(); return; }
            if (pending) return;
            pending = true;
            dispatcher.Dispatch(Render);
        }

        void Render()
        {
            pending = false;
            rows.Children.Clear();
            if (Prop.Make(HeaderTemplate, null, this, false) is View header) rows.Children.Add(header);
            var items = DataSource?.DisplayItems ?? new();
            if (items.Count == 0 && EmptyView is not null)
                rows.Children.Add(EmptyView as View ?? new Label { Text = EmptyView.ToString() });
            foreach (var item in items)
            {
                var view = item is GroupResult g
                    ? Prop.Make(GroupHeaderTemplate, g, this) ?? new Label { Text = g.Key?.ToString(), BindingContext = g }
                    : Prop.Make(ItemTemplate, item, this);
                if (view is not null) rows.Children.Add(view);
                if (Equals(item, swiped) && Prop.Make(EndSwipeTemplate, item, this) is View swipe) rows.Children.Add(swipe);
            }
            if (Prop.Make(FooterTemplate, null, this, false) is View footer) rows.Children.Add(footer);
        }

        bool Shows(object item) => item is not null && DataSource?.DisplayItems.Contains(item) == true;

        /// <summary>
        /// Tapping selects nothing in this stub: SelectionMode and SelectionBackground are ignored,
        /// whereas the real list selects a tapped record in Single mode.
        /// </summary>
        public bool Tap(object item)
        {
            if (!Shows(item)) return false;
            if (swiped is not null) { swiped = null; Invalidate(); }
            var args = new ItemTappedEventArgs { DataItem = item, ItemType = item is GroupResult ? ItemType.GroupHeader : ItemType.Record };
            if (item is GroupResult g)
            {
                var e = new GroupExpandCollapseChangingEventArgs { Groups = { g } };
                (g.IsExpanded ? GroupCollapsing : GroupExpanding)?.Invoke(this, e);
                if (!e.Cancel) SetExpanded(g, !g.IsExpanded);
            }
            ItemTapped?.Invoke(this, args);
            if (TapCommand?.CanExecute(args) == true) TapCommand.Execute(args);
            return true;
        }

        /// <summary>
        /// Holding is not handled in this stub and always reports false, whereas the real list
        /// raises its long-press event.
        /// </summary>
        public bool Hold(object item) => false;

        /// <summary>
        /// The stub opens a swipe at once with the fixed SwipeOffset and shows EndSwipeTemplate as
        /// an extra row under the item, instead of sliding the item by the drag distance over the
        /// swipe view; SwipeThreshold is ignored.
        /// </summary>
        public bool Swipe(object item)
        {
            if (!AllowSwiping || item is GroupResult || !Shows(item)) return false;
            var e = new SwipingEventArgs { DataItem = item, Offset = SwipeOffset };
            Swiping?.Invoke(this, e);
            if (e.Cancel) return true;
            swiped = item;
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { DataItem = item, Offset = SwipeOffset });
            Invalidate();
            return true;
        }

        /// <summary>
        /// With LoadMoreOption.Manual no load-more button is ever shown here, unlike the real list.
        /// </summary>
        public bool ScrollToEnd()
        {
            var lines = (DataSource?.DisplayItems.Count ?? 0) + (HeaderTemplate is null ? 0 : 1) + (FooterTemplate is null ? 0 : 1);
            VisualContainer.ScrollRows.LastBodyVisibleLineIndex = lines - 1;
            VisualContainer.ScrollRows.Raise();
            if (LoadMoreOption is LoadMoreOption.Auto or LoadMoreOption.AutoOnScroll && LoadMoreCommand?.CanExecute(LoadMoreCommandParameter) == true)
                LoadMoreCommand.Execute(LoadMoreCommandParameter);
            return true;
        }
    }
}
