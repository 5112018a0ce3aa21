/*
 * Extends the WPF tree view with a GridViewColumnCollection and sorts the bound items when a
 * column header is clicked. The constructor registers a Click handler on the control itself, so it
 * catches button clicks that bubble up from inside it. For a normal column header, the handler
 * works out the direction from the header clicked last. It then applies a single SortDescription
 * to the default view of ItemsSource, using the property name attached to that column, and records
 * the direction on the header. The converter maps an element's data context to a double: 0 for
 * WorkflowDataModel, 14 for TaskDataModel, and -14 for anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.CustomControls
{
    public class TreeListView : TreeView
    {
        /// <summary>
        /// Holds the delegate that the constructor passes to AddHandler for ButtonBase.ClickEvent.
        /// </summary>
        private readonly RoutedEventHandler columnClickHandler;
        /// <summary>
        /// The header sorted most recently, or null before the first sort. DetermineSortDirection
        /// compares against it to decide whether to flip the direction or start again at Ascending,
        /// and clears its direction marker when another header is clicked.
        /// </summary>
        private GridViewColumnHeader lastClickedHeader;


        public static readonly DependencyProperty AllowsColumnReorderProperty =
            DependencyProperty.Register(
            "AllowsColumnReorder",
            typeof(bool),
            typeof(TreeListView),
            new UIPropertyMetadata(null)
            );


        /// <summary>
        /// The metadata default is null, and the constructor gives each instance its own
        /// collection. A collection set as a metadata default would be one object shared by every
        /// TreeListView.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(
            "Columns",
            typeof(GridViewColumnCollection),
            typeof(TreeListView),
            new UIPropertyMetadata(null));


        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)this.GetValue(ColumnsProperty); }
            set { this.SetValue(ColumnsProperty, value); }
        }

        public bool AllowsColumnReorder
        {
            get { return (bool)this.GetValue(AllowsColumnReorderProperty); }
            set { this.SetValue(AllowsColumnReorderProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When it is false, OnGridViewColumnHeaderClick returns at once and
        /// header clicks do nothing.
        /// </summary>
        public static readonly DependencyProperty AllowsColumnSortingProperty =
            DependencyProperty.Register(
            "AllowsColumnSorting",
            typeof(bool),
            typeof(TreeListView),
            new UIPropertyMetadata(true));

        public bool AllowsColumnSorting
        {
            get { return (bool)this.GetValue(AllowsColumnSortingProperty); }
            set { this.SetValue(AllowsColumnSortingProperty, value); }
        }

        /// <summary>
        /// Attached to a GridViewColumn, this names the item property that the column sorts by. It
        /// becomes the property path of the SortDescription, and a column without it is not sorted.
        /// </summary>
        public static readonly DependencyProperty ColumnPropertyToSortProperty = DependencyProperty.RegisterAttached("ColumnPropertyToSort", typeof(string), typeof(TreeListView), new UIPropertyMetadata());

        /// <summary>
        /// Returns string.Empty for a null column. For a column that has never been set, it returns
        /// the unset value, null, and SortColumn treats null and empty alike.
        /// </summary>
        public static string GetColumnPropertyToSort(GridViewColumn column)
        {
            string str = string.Empty;
            if (column != null)
            {
                str = column.GetValue(ColumnPropertyToSortProperty) as string;
            }
            return str;
        }

        public static void SetColumnPropertyToSort(GridViewColumn column, string property)
        {
            if (column != null)
            {
                column.SetValue(ColumnPropertyToSortProperty, property);
            }
        }



        /// <summary>
        /// Attached to a header, this holds its current sort direction. Null means the header is
        /// not the sorted one.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderSortDirectionProperty =
            DependencyProperty.RegisterAttached("ColumnHeaderSortDirection", typeof(ListSortDirection?), typeof(TreeListView), new UIPropertyMetadata(null));

        public static ListSortDirection? GetColumnHeaderSortDirection(GridViewColumnHeader columnHeader)
        {
            ListSortDirection? direction = null;
            if (columnHeader != null)
            {
                direction = (ListSortDirection?)columnHeader.GetValue(ColumnHeaderSortDirectionProperty);
            }
            return direction;
        }

        public static void SetColumnHeaderSortDirection(GridViewColumnHeader columnHeader, ListSortDirection? sortDirection)
        {
            if (columnHeader != null)
            {
                columnHeader.SetValue(ColumnHeaderSortDirectionProperty, sortDirection);
            }
        }

        static TreeListView()
        {
            // Makes WPF look up the theme style keyed to TreeListView rather than inheriting the
            // TreeView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }


        public TreeListView()
        {
            Columns = new GridViewColumnCollection();
            columnClickHandler = OnGridViewColumnHeaderClick;
            // GridViewColumnHeader derives from ButtonBase, so header clicks reach this handler as
            // bubbling Click events. Clicks from other buttons inside the tree, such as expander
            // toggle buttons, arrive here too and are filtered out by the handler.
            AddHandler(ButtonBase.ClickEvent, columnClickHandler);
        }


        private void OnGridViewColumnHeaderClick(object sender, RoutedEventArgs args)
        {
            if (AllowsColumnSorting == false)
            {
                return;
            }

            // The as-cast gives null for any other button, and ShouldColumnHeaderSort then rejects
            // it.
            GridViewColumnHeader columnHeader = args.OriginalSource as GridViewColumnHeader;
            if (ShouldColumnHeaderSort(columnHeader))
            {
                ListSortDirection sortDirection = DetermineSortDirection(columnHeader);
                SortColumn(columnHeader, sortDirection);

                // This runs after DetermineSortDirection on purpose: that method must still see
                // the previous header in lastClickedHeader. Updating the field first would make
                // every click look like a repeat click.
                SetColumnHeaderSortDirection(columnHeader, sortDirection);
                lastClickedHeader = columnHeader;
            }
        }

        private bool ShouldColumnHeaderSort(GridViewColumnHeader columnHeader)
        {
            bool shouldSort = false;

            // Only Normal headers sort. Padding and Floating headers are rejected.
            if ((columnHeader != null) && (columnHeader.Role == GridViewColumnHeaderRole.Normal))
            {
                shouldSort = true;
            }

            return shouldSort;
        }

        /// <summary>
        /// Trace: first click on column A gives Ascending. Since lastClickedHeader is null,
        /// clearing it is a no-op. A second click on A reads Ascending and returns Descending, and
        /// a third returns Ascending again. A later click on B returns Ascending and sets A's
        /// marker to null.
        /// </summary>
        private ListSortDirection DetermineSortDirection(GridViewColumnHeader columnHeader)
        {
            ListSortDirection sortDirection = ListSortDirection.Ascending;

            if (columnHeader != lastClickedHeader)
            {
                // Always default sort direction to Ascending when clicking another column header.
                sortDirection = ListSortDirection.Ascending;
                SetColumnHeaderSortDirection(lastClickedHeader, null);
            }
            else
            {
                ListSortDirection? currentSortDirection = GetColumnHeaderSortDirection(columnHeader);

                // Sort again on the same previously clicked column header to reverse the sort direction
                if ((currentSortDirection.GetValueOrDefault() == ListSortDirection.Ascending) && (currentSortDirection.HasValue))
                {
                    sortDirection = ListSortDirection.Descending;
                }
                else
                {
                    sortDirection = ListSortDirection.Ascending;
                }
            }

            return sortDirection;
        }

        /// <summary>
        /// Only the default view of ItemsSource is sorted. Nothing happens when items were added
        /// directly without ItemsSource, or when the column has no sort property. Clearing the
        /// existing descriptions first means only the last clicked column sorts. Child collections
        /// at deeper tree levels have their own views, and they are not touched here.
        /// </summary>
        private void SortColumn(GridViewColumnHeader columnHeader, ListSortDirection sortDirection)
        {
            if (columnHeader != null)
            {
                string sortBy = GetColumnPropertyToSort(columnHeader.Column);
                if (!string.IsNullOrEmpty(sortBy))
                {
                    if (ItemsSource != null)
                    {
                        ICollectionView dataView = CollectionViewSource.GetDefaultView(ItemsSource);
                        if (dataView != null)
                        {
                            dataView.SortDescriptions.Clear();
                            dataView.SortDescriptions.Add(new SortDescription(sortBy, sortDirection));
                            dataView.Refresh();
                        }
                    }
                }
            }
        }


    }


    /// <summary>
    /// Adds no members, so it differs from ToggleButton only in its type.
    /// </summary>
    public class TreeListViewExpander : ToggleButton
    {

    }

    /// <summary>
    /// Converts only to double and is one-way, since ConvertBack always throws.
    /// </summary>
    public class TreeListViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Any other target type falls through to the NotSupportedException below.
            if (targetType == typeof(double))
            {
                if (typeof(DependencyObject).IsAssignableFrom(value.GetType()) == true)
                {
                    FrameworkElement e = value as FrameworkElement;
                    if (e != null)
                    {
                        if (e.DataContext is WorkflowDataModel)
                        {
                            return 0.0d;
                        }
                        else if (e.DataContext is TaskDataModel)
                        {
                            return 14.0d;
                        }
                    }
                    // Reached when the value is a DependencyObject but not a FrameworkElement, or
                    // when its DataContext is neither model type.
                    return -14.0d;
                }
            }

            // Reached when the target is not double, or when a value for a double target is not a
            // DependencyObject.
            throw new NotSupportedException(String.Format("Cannot convert from <{0}> to <{1}> using <TreeListViewConverter>.", value.GetType(), targetType));
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
