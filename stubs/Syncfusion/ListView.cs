// Stand-ins for Syncfusion.ListView.XForms, Syncfusion.DataSource and the list view helpers: a
// plain Xamarin.Forms list that sorts and groups its items, shows each through its template and
// raises ItemTapped when an item is tapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
        public Func<object, object> KeySelector { get; set; }
        public IComparer<GroupResult> Comparer { get; set; }
    }

    public class DataSource
    {
        public object Source { get; set; }

        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        private static object Value(object item, string property) =>
            item?.GetType().GetProperty(property)?.GetValue(item);

        /// <summary>The items of Source in the order of the sort descriptors.</summary>
        public IList DisplayItems
        {
            get
            {
                var items = (Source as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
                IOrderedEnumerable<object> ordered = null;
                foreach (var sort in SortDescriptors)
                {
                    Func<object, object> key = item => Value(item, sort.PropertyName);
                    ordered = ordered == null
                        ? (sort.Direction == ListSortDirection.Ascending ? items.OrderBy(key) : items.OrderByDescending(key))
                        : (sort.Direction == ListSortDirection.Ascending ? ordered.ThenBy(key) : ordered.ThenByDescending(key));
                }
                return (ordered ?? items).ToList();
            }
        }

        /// <summary>The display items in groups of the first group descriptor, or null when nothing groups them.</summary>
        public IList<GroupResult> Groups
        {
            get
            {
                // Only the first group descriptor is applied in this stub, whereas Syncfusion's
                // DataSource groups by each descriptor in turn into nested groups.
                var group = GroupDescriptors.FirstOrDefault();
                if (group == null)
                    return null;
                var keySelector = group.KeySelector ?? (item => Value(item, group.PropertyName));
                var groups = DisplayItems.Cast<object>().GroupBy(keySelector)
                    .Select(g => new GroupResult(g.Key, g.ToList())).ToList();
                if (group.Comparer != null)
                    groups.Sort(group.Comparer);
                return groups;
            }
        }
    }
}

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height
    }

    public enum LoadMoreOption
    {
        None,
        Manual,
        Auto
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class LayoutBase
    {
    }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class LoadMoreIndicator : ActivityIndicator
    {
    }

    public class ExtendedScrollView : ScrollView
    {
    }

    public class SfListView : Grid, IDisposable
    {
        private readonly StackLayout _items = new StackLayout { Spacing = 0 };
        private readonly ExtendedScrollView _scrollView = new ExtendedScrollView();
        private object _itemsSource;
        private DataTemplate _itemTemplate;

        public SfListView()
        {
            _scrollView.Content = _items;
            Children.Add(_scrollView);
            DataSource.SortDescriptors.CollectionChanged += (s, e) => Refresh();
            DataSource.GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public DataSource.DataSource DataSource { get; } = new DataSource.DataSource();

        public object ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is System.Collections.Specialized.INotifyCollectionChanged old)
                    old.CollectionChanged -= OnItemsChanged;
                _itemsSource = value;
                if (_itemsSource is System.Collections.Specialized.INotifyCollectionChanged changing)
                    changing.CollectionChanged += OnItemsChanged;
                DataSource.Source = value;
                Refresh();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set
            {
                _itemTemplate = value;
                Refresh();
            }
        }

        public DataTemplate GroupHeaderTemplate { get; set; }
        /// <summary>
        /// SelectionBackgroundColor, ItemSpacing, ItemSize, IsScrollingEnabled, AutoFitMode,
        /// LayoutManager, AllowSwiping, SelectionMode, AllowGroupExpandCollapse, SwipeOffset and
        /// IsBusy are only stored in this stub and nothing reads them, whereas in SfListView they
        /// drive selection, item sizing, grid layout, scrolling, swiping, group collapsing and the
        /// busy indicator.
        /// </summary>
        public Color SelectionBackgroundColor { get; set; }
        public Thickness ItemSpacing { get; set; }
        public double ItemSize { get; set; }
        public bool IsScrollingEnabled { get; set; } = true;
        public AutoFitMode AutoFitMode { get; set; }
        public LayoutBase LayoutManager { get; set; }
        public bool AllowSwiping { get; set; }
        public LoadMoreOption LoadMoreOption { get; set; }
        public ICommand LoadMoreCommand { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public bool AllowGroupExpandCollapse { get; set; }
        public double SwipeOffset { get; set; }
        public bool IsBusy { get; set; }

        private void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(Refresh);
        }

        private View Create(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            view.BindingContext = item;
            return view;
        }

        /// <summary>Builds the shown items anew: group headers, items, and the load-more entry.</summary>
        public void Refresh()
        {
            _items.Children.Clear();
            if (ItemTemplate == null || DataSource.Source == null)
                return;
            var groups = DataSource.Groups ?? new List<GroupResult> { new GroupResult(null, DataSource.DisplayItems) };
            foreach (var group in groups)
            {
                if (group.Key != null && GroupHeaderTemplate != null)
                    _items.Children.Add(Create(GroupHeaderTemplate, group));
                foreach (var item in group.Items)
                {
                    var view = Create(ItemTemplate, item);
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
                    view.GestureRecognizers.Add(tap);
                    _items.Children.Add(view);
                }
            }
            // Loading more is a button added at the end whenever the option is not None and the
            // command can run, while in SfListView the Auto option runs the command by itself when
            // the list is scrolled to its end.
            if (LoadMoreOption != LoadMoreOption.None && LoadMoreCommand != null && LoadMoreCommand.CanExecute(this))
                _items.Children.Add(new Button { Text = "…", Command = new Command(() => LoadMoreCommand.Execute(this)) });
        }

        public void ScrollTo(double offset, bool animated)
        {
            _scrollView.ScrollToAsync(0, offset, animated);
        }

        internal ExtendedScrollView ScrollView => _scrollView;

        public void Dispose()
        {
            ItemsSource = null;
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public static class SfListViewHelper
    {
        public static Syncfusion.ListView.XForms.ExtendedScrollView GetScrollView(this Syncfusion.ListView.XForms.SfListView listView)
        {
            return listView.ScrollView;
        }
    }
}
