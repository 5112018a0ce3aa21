// Stands in for Telerik UI for WPF's RadTreeListView and TreeListViewTableDefinition (Telerik.Windows.Controls and
// .TreeListView, a commercial library no registry serves), with only the members 004's job status monitor uses:
// a WPF DataGrid showing the items and, under each expanded one, its children (double-click or the Right/Left
// keys expand and collapse the selected row; its header shows + or -).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;

namespace Telerik.Windows.Controls
{
    public class RadTreeListView : GridViewDataControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadTreeListView),
                new PropertyMetadata(null, (d, e) => ((RadTreeListView)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        private readonly ObservableCollection<object> rows = new ObservableCollection<object>();
        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        private readonly HashSet<object> expanded = new HashSet<object>();
        private readonly Collection<TreeListViewTableDefinition> childTableDefinitions = new Collection<TreeListViewTableDefinition>();

        public RadTreeListView()
        {
            Grid.ItemsSource = rows;
            // Expansion shows as + or - text in the row header in this stub, while Telerik's
            // RadTreeListView draws a toggle button on each row that has children.
            Grid.LoadingRow += (s, e) => e.Row.Header = GetChildren(e.Row.Item) == null ? "" : IsExpanded(e.Row.Item) ? "-" : "+";
            Grid.MouseDoubleClick += (s, e) => ToggleSelected(null);
            // A header click sorts the top-level items (through their view), children stay under their parent.
            Grid.Sorting += (s, e) =>
            {
                e.Handled = true;
                ICollectionView view = ItemsSource == null ? null : CollectionViewSource.GetDefaultView(ItemsSource);
                if (view == null || string.IsNullOrEmpty(e.Column.SortMemberPath))
                {
                    return;
                }
                ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                foreach (DataGridColumn column in Grid.Columns)
                {
                    column.SortDirection = null;
                }
                e.Column.SortDirection = direction;
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, direction));
            };
            Grid.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Right || e.Key == Key.Left)
                {
                    e.Handled = ToggleSelected(e.Key == Key.Right);
                }
            };
        }

        public event EventHandler<EventArgs> DataLoaded;

        public event EventHandler<RowEventArgs> RowIsExpandedChanged;

        public event EventHandler<RowCancelEventArgs> RowIsExpandedChanging;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Collection<TreeListViewTableDefinition> ChildTableDefinitions
        {
            get { return childTableDefinitions; }
        }

        public void ExpandAllHierarchyItems()
        {
            SetAll(true);
        }

        public void CollapseAllHierarchyItems()
        {
            SetAll(false);
        }

        private void SetAll(bool expand)
        {
            List<object> items = new List<object>();
            Collect(ItemsSource, items);
            foreach (object item in items)
            {
                if (GetChildren(item) != null && IsExpanded(item) != expand)
                {
                    SetExpanded(item, expand);
                }
            }
            Rebuild();
        }

        private void Collect(IEnumerable source, List<object> items)
        {
            if (source == null)
            {
                return;
            }
            foreach (object item in source)
            {
                items.Add(item);
                Collect(GetChildren(item), items);
            }
        }

        private bool ToggleSelected(bool? expand)
        {
            object item = Grid.SelectedItem;
            if (item == null || GetChildren(item) == null || IsExpanded(item) == (expand ?? !IsExpanded(item)))
            {
                return false;
            }
            RowCancelEventArgs changing = new RowCancelEventArgs(new GridViewRowItem(item));
            if (RowIsExpandedChanging != null)
            {
                RowIsExpandedChanging(this, changing);
            }
            if (changing.Cancel)
            {
                return true;
            }
            SetExpanded(item, !IsExpanded(item));
            Rebuild();
            Grid.SelectedItem = item;
            if (RowIsExpandedChanged != null)
            {
                RowIsExpandedChanged(this, new RowEventArgs(new GridViewRowItem(item)));
            }
            return true;
        }

        /// <summary>An item's IsExpanded property where it has one, otherwise the tree's own record.</summary>
        private bool IsExpanded(object item)
        {
            PropertyInfo property = item.GetType().GetProperty("IsExpanded", typeof(bool));
            return property != null ? (bool)property.GetValue(item, null) : expanded.Contains(item);
        }

        private void SetExpanded(object item, bool value)
        {
            PropertyInfo property = item.GetType().GetProperty("IsExpanded", typeof(bool));
            if (property != null && property.CanWrite)
            {
                property.SetValue(item, value, null);
            }
            else if (value)
            {
                expanded.Add(item);
            }
            else
            {
                expanded.Remove(item);
            }
        }

        /// <summary>The item's children through the child table definition's binding, or null.</summary>
        private IEnumerable GetChildren(object item)
        {
            if (childTableDefinitions.Count == 0 || childTableDefinitions[0].ItemsSource == null || item == null)
            {
                return null;
            }
            FrameworkElement probe = new FrameworkElement { DataContext = item };
            probe.SetBinding(FrameworkElement.TagProperty, childTableDefinitions[0].ItemsSource);
            return probe.Tag as IEnumerable;
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            Rebuild();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>Lays the items out again: each item, then the children of the expanded ones.</summary>
        private void Rebuild()
        {
            foreach (INotifyCollectionChanged source in watched)
            {
                source.CollectionChanged -= OnSourceCollectionChanged;
            }
            watched.Clear();
            List<object> selected = new List<object>();
            foreach (object item in Grid.SelectedItems)
            {
                selected.Add(item);
            }
            rows.Clear();
            Add(ItemsSource);
            foreach (object item in selected)
            {
                if (rows.Contains(item))
                {
                    Grid.SelectedItems.Add(item);
                }
            }
            if (DataLoaded != null)
            {
                DataLoaded(this, EventArgs.Empty);
            }
        }

        private void Add(IEnumerable source)
        {
            if (source == null)
            {
                return;
            }
            INotifyCollectionChanged notifying = source as INotifyCollectionChanged;
            if (notifying != null)
            {
                notifying.CollectionChanged += OnSourceCollectionChanged;
                watched.Add(notifying);
            }
            foreach (object item in source)
            {
                rows.Add(item);
                if (IsExpanded(item))
                {
                    Add(GetChildren(item));
                }
            }
        }
    }
}

namespace Telerik.Windows.Controls.TreeListView
{
    /// <summary>Names, through a binding on each item, the collection of its children.</summary>
    public class TreeListViewTableDefinition
    {
        public BindingBase ItemsSource { get; set; }
    }
}
