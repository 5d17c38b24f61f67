// Stand-in for CarouselView.FormsPlugin's CarouselViewControl: shows the page of its items at
// Position through the item template; moving the position shows another page, and a swipe moves
// it one page on within the items.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty IndicatorsTintColorProperty =
            BindableProperty.Create("IndicatorsTintColor", typeof(Color), typeof(CarouselViewControl), Color.Default);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create("CurrentPageIndicatorTintColor", typeof(Color), typeof(CarouselViewControl), Color.Default);

        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;
        private int _position;

        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; Update(); } }
        public DataTemplate ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; Update(); } }
        public int Position { get => _position; set { _position = value; Update(); } }
        public int InterPageSpacing { get; set; }
        public CarouselViewOrientation Orientation { get; set; }
        public bool ShowIndicators { get; set; }

        /// <summary>The number of pages.</summary>
        public int Count => ItemsSource?.Cast<object>().Count() ?? 0;

        /// <summary>A swipe to the left shows the next page, to the right the previous one.</summary>
        public void Swipe(bool left)
        {
            Position = Math.Max(0, Math.Min(Count - 1, Position + (left ? 1 : -1)));
        }

        private void Update()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            if (item == null || ItemTemplate == null)
                return;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            view.BindingContext = item;
            Content = view;
        }
    }
}
