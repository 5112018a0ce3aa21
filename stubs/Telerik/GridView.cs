// Stands in for Telerik UI for WPF's RadGridView, GridViewColumn/GridViewDataColumn, SortingState, GridViewLength
// and the grid event args (Telerik.Windows.Controls and .GridView, a commercial library no registry serves),
// with only the members 004's job status monitor uses, built on WPF's own DataGrid.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum SortingState
    {
        None,
        Ascending,
        Descending
    }

    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        SizeToCells,
        SizeToHeader,
        Star
    }

    public struct GridViewLength
    {
        public GridViewLength(double value) : this(value, GridViewLengthUnitType.Pixel)
        {
        }

        public GridViewLength(double value, GridViewLengthUnitType unitType) : this()
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; private set; }

        public GridViewLengthUnitType UnitType { get; private set; }

        public static implicit operator GridViewLength(double value)
        {
            return new GridViewLength(value);
        }

        internal DataGridLength ToDataGridLength()
        {
            return new DataGridLength(Value, (DataGridLengthUnitType)Enum.Parse(typeof(DataGridLengthUnitType), UnitType.ToString()));
        }
    }

    /// <summary>A grid column: a DataGrid template column with a GridViewLength width and a sorting state.</summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// Write-only in this stub, and it hides the DataGrid's own Width; Telerik's
        /// GridViewColumn.Width can also be read.
        /// </summary>
        public new GridViewLength Width
        {
            set { base.Width = value.ToDataGridLength(); }
        }

        /// <summary>The column's sort, kept in the DataGrid's own SortDirection.</summary>
        public SortingState SortingState
        {
            get { return SortDirection == null ? SortingState.None : SortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending; }
            set { SortDirection = value == SortingState.None ? (ListSortDirection?)null : value == SortingState.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending; }
        }
    }

    /// <summary>A column showing, as text, what its DataMemberBinding gives for each row, sorted by that member.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        private BindingBase dataMemberBinding;

        public BindingBase DataMemberBinding
        {
            get { return dataMemberBinding; }
            set
            {
                dataMemberBinding = value;
                Binding binding = value as Binding;
                if (string.IsNullOrEmpty(SortMemberPath) && binding != null && binding.Path != null)
                {
                    SortMemberPath = binding.Path.Path;
                }
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate == null && dataMemberBinding != null)
            {
                TextBlock text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, dataMemberBinding);
                return text;
            }
            return base.GenerateElement(cell, dataItem);
        }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public class GridViewColumnEventArgs : EventArgs
    {
        public GridViewColumnEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }
    }

    public class ColumnWidthChangedEventArgs : GridViewColumnEventArgs
    {
        public ColumnWidthChangedEventArgs(GridViewColumn column) : base(column)
        {
        }
    }

    public class ColumnWidthChangingEventArgs : GridViewColumnEventArgs
    {
        public ColumnWidthChangingEventArgs(GridViewColumn column) : base(column)
        {
        }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// What RadGridView and RadTreeListView share: a read-only, non-generating DataGrid that raises the
    /// Telerik-shaped selection, reorder and column width events.
    /// </summary>
    public abstract class GridViewDataControl : System.Windows.Controls.Decorator
    {
        /// <summary>
        /// Read-only, with no row adding or deleting and no property to change that in this stub;
        /// Telerik's RadGridView lets users edit cells by default.
        /// </summary>
        protected readonly DataGrid Grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, IsReadOnly = true };

        protected GridViewDataControl()
        {
            Child = Grid;
            Grid.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == Grid && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangeEventArgs(e.RemovedItems, e.AddedItems));
                }
            };
            Grid.ColumnReordered += (s, e) =>
            {
                if (ColumnReordered != null)
                {
                    ColumnReordered(this, new GridViewColumnEventArgs(e.Column as GridViewColumn));
                }
            };
            DependencyPropertyDescriptor actualWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            // Both events are raised after ActualWidth has already changed, so setting Cancel in a
            // ColumnWidthChanging handler has no effect in this stub; in Telerik,
            // ColumnWidthChanging comes before the resize and Cancel stops it.
            EventHandler widthChanged = (s, e) =>
            {
                if (ColumnWidthChanging != null)
                {
                    ColumnWidthChanging(this, new ColumnWidthChangingEventArgs(s as GridViewColumn));
                }
                if (ColumnWidthChanged != null)
                {
                    ColumnWidthChanged(this, new ColumnWidthChangedEventArgs(s as GridViewColumn));
                }
            };
            Grid.Columns.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (DataGridColumn column in e.OldItems)
                    {
                        actualWidth.RemoveValueChanged(column, widthChanged);
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (DataGridColumn column in e.NewItems)
                    {
                        actualWidth.AddValueChanged(column, widthChanged);
                    }
                }
            };
        }

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<GridViewColumnEventArgs> ColumnReordered;

        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged;

        public event EventHandler<ColumnWidthChangingEventArgs> ColumnWidthChanging;

        public ObservableCollection<DataGridColumn> Columns
        {
            get { return Grid.Columns; }
        }

        public ItemCollection Items
        {
            get { return Grid.Items; }
        }

        public IList SelectedItems
        {
            get { return Grid.SelectedItems; }
        }

        public object SelectedItem
        {
            get { return Grid.SelectedItem; }
        }

        public bool AutoGenerateColumns
        {
            get { return Grid.AutoGenerateColumns; }
            set { Grid.AutoGenerateColumns = value; }
        }

        /// <summary>Moves the column shown at display index <paramref name="sourceIndex"/> to <paramref name="destinationIndex"/>.</summary>
        public void ReorderColumns(int sourceIndex, int destinationIndex)
        {
            foreach (DataGridColumn column in Grid.Columns)
            {
                if (column.DisplayIndex == sourceIndex)
                {
                    column.DisplayIndex = destinationIndex;
                    return;
                }
            }
        }
    }

    public class RadGridView : GridViewDataControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadGridView),
                new PropertyMetadata(null, (d, e) => ((RadGridView)d).Grid.ItemsSource = (IEnumerable)e.NewValue));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A row of a grid or tree-list: the item it shows.</summary>
    public class GridViewRowItem
    {
        public GridViewRowItem(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }

    public class RowCancelEventArgs : RowEventArgs
    {
        public RowCancelEventArgs(GridViewRowItem row) : base(row)
        {
        }

        public bool Cancel { get; set; }

        public bool Handled { get; set; }
    }
}
