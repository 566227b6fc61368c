// Stand-in for the Syncfusion.Maui.DataGrid package (not served here): only the members the app calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.DataGrid;

public enum RowType { DefaultRow, HeaderRow, CaptionCoveredRow, GroupSummaryRow, TableSummaryRow }
public enum AutoGenerateColumnsMode { None, Reset, ResetAll, RetainOld }
public enum ColumnWidthMode { None, Auto, Fill, FitByCell, FitByHeader, LastColumnFill }
public enum GridLinesVisibility { None, Horizontal, Vertical, Both }
public enum DataGridNavigationMode { Cell, Row }

public class GridLongPressEventArgs : EventArgs { public object? RowData { get; init; } }

public class DataRowBase
{
    public RowType RowType { get; init; }
    public object? RowData { get; init; }
}

public class DataColumnBase
{
    public object? RowData { get; init; }
    public int ColumnIndex { get; init; }
}

public class DataGridColumn : BindableObject
{
    public string HeaderText { get; set; } = "";
    public string MappingName { get; set; } = "";
    public Style? CellStyle { get; set; }
}

public class DataGridTextColumn : DataGridColumn { }

// A cell: a Label with the column's value; CellStyle applies to it.
public class DataGridCell : ContentView
{
    public static readonly BindableProperty TextColorProperty = Prop.Create<DataGridCell, Color>(nameof(TextColor), changed: c => c.label.TextColor = c.TextColor);
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public DataColumnBase? DataColumn { get; init; }
    readonly Label label = new();
    public DataGridCell(string text) { label.Text = text; Content = label; }
}

public class DataGridIndentCell : ContentView { }

public class DataGridCaptionSummaryCell : ContentView
{
    public object? CellValue { get; init; }
    public int ColumnIndex { get; init; }
}

public class DataGridRow : HorizontalStackLayout
{
    public DataRowBase? DataRow { get; init; }
}

// A header row of column titles, then one row of cells per item.
public class SfDataGrid : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = Prop.Create<SfDataGrid, IEnumerable>(nameof(ItemsSource), changed: g => g.SourceChanged());
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public ObservableCollection<DataGridColumn> Columns { get; } = new();
    public string? GroupCaptionTextFormat { get; set; }
    public AutoGenerateColumnsMode AutoGenerateColumnsMode { get; set; } = AutoGenerateColumnsMode.Reset;
    /// <summary>
    /// This setting and the size, frozen-column, grid-line, navigation, grouping and alternation
    /// settings below it are only stored; Render applies none of them.
    /// </summary>
    public ColumnWidthMode ColumnWidthMode { get; set; }
    public double DefaultColumnWidth { get; set; }
    public int FrozenColumnCount { get; set; }
    public GridLinesVisibility GridLinesVisibility { get; set; }
    public GridLinesVisibility HeaderGridLinesVisibility { get; set; }
    public double HeaderRowHeight { get; set; }
    public double RowHeight { get; set; }
    public double IndentColumnWidth { get; set; }
    public DataGridNavigationMode NavigationMode { get; set; }
    public bool AllowGroupExpandCollapse { get; set; }
    public int AlternationRowCount { get; set; }

    IEnumerable? watched;

    public SfDataGrid() => Columns.CollectionChanged += (s, e) => Render();

    void SourceChanged()
    {
        Prop.Watch(watched, ItemsSource, OnItemsChanged);
        watched = ItemsSource;
        Render();
    }

    void OnItemsChanged(object? s, NotifyCollectionChangedEventArgs e) => Render();

    /// <summary>
    /// Every row is rebuilt on each source, collection or column change, with no grouping, sorting
    /// or selection, unlike the real grid.
    /// </summary>
    void Render()
    {
        var items = Prop.List(ItemsSource);
        var columns = Columns.ToList();
        // Columns come from the first item's public properties only while Columns is empty, and
        // every mode except None acts the same way.
        if (columns.Count == 0 && AutoGenerateColumnsMode != AutoGenerateColumnsMode.None && items.FirstOrDefault() is object first)
            columns = first.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => (DataGridColumn)new DataGridTextColumn { HeaderText = p.Name, MappingName = p.Name }).ToList();
        var layout = new VerticalStackLayout();
        if (columns.Count > 0)
        {
            var header = new DataGridRow { DataRow = new DataRowBase { RowType = RowType.HeaderRow } };
            foreach (var c in columns) header.Children.Add(new Label { Text = c.HeaderText });
            layout.Children.Add(header);
            foreach (var item in items)
            {
                var row = new DataGridRow { DataRow = new DataRowBase { RowType = RowType.DefaultRow, RowData = item }, BindingContext = item };
                for (var i = 0; i < columns.Count; i++)
                    row.Children.Add(new DataGridCell(Prop.Text(item, columns[i].MappingName)) { DataColumn = new DataColumnBase { RowData = item, ColumnIndex = i }, Style = columns[i].CellStyle });
                layout.Children.Add(row);
            }
        }
        Content = layout;
    }
}
