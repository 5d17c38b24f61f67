// Stand-ins for Syncfusion's navigation drawer, pull-to-refresh, popup layout and accordion:
// plain Xamarin.Forms layouts that show what they are given and react as the real ones do
// (the drawer opens and closes, a pull raises Refreshing, a popup shows its templates while open,
// an accordion item shows its content while expanded).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    public enum Transition
    {
        Push,
        Reveal,
        SlideOnTop
    }

    public class SfNavigationDrawer : StackLayout
    {
        private readonly StackLayout _drawer = new StackLayout { IsVisible = false };
        private readonly ContentView _header = new ContentView();
        private readonly ContentView _drawerContent = new ContentView();
        private readonly ContentView _footer = new ContentView();
        private readonly ContentView _content = new ContentView();

        public SfNavigationDrawer()
        {
            _drawer.Children.Add(_header);
            _drawer.Children.Add(_drawerContent);
            _drawer.Children.Add(_footer);
            Children.Add(_drawer);
            Children.Add(_content);
        }

        public double DrawerWidth { get; set; }
        public double DrawerHeaderHeight { get; set; }
        public double DrawerFooterHeight { get; set; }
        public Transition Transition { get; set; }

        public View ContentView { get => _content.Content; set => _content.Content = value; }
        public View DrawerHeaderView { get => _header.Content; set => _header.Content = value; }
        public View DrawerContentView { get => _drawerContent.Content; set => _drawerContent.Content = value; }
        public View DrawerFooterView { get => _footer.Content; set => _footer.Content = value; }

        /// <summary>True while the drawer is open.</summary>
        public bool IsOpen => _drawer.IsVisible;

        /// <summary>
        /// Opening hides the main content and shows the drawer stacked above it; Syncfusion slides
        /// the drawer in beside or over the content, using Transition and DrawerWidth, which are
        /// only stored here.
        /// </summary>
        public void ToggleDrawer()
        {
            _drawer.IsVisible = !_drawer.IsVisible;
            _content.IsVisible = !_drawer.IsVisible;
        }
    }
}

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        Push,
        SlideOnTop,
        Invert
    }

    public class RefreshingEventArgs : EventArgs
    {
        public bool Refreshed { get; set; }
    }

    public delegate void RefreshingEventHandler(object sender, RefreshingEventArgs e);

    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty ProgressStrokeColorProperty =
            BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);

        public event RefreshingEventHandler Refreshing;

        public Color ProgressStrokeColor
        {
            get => (Color)GetValue(ProgressStrokeColorProperty);
            set => SetValue(ProgressStrokeColorProperty, value);
        }

        /// <summary>
        /// The refresh content sizes, transition mode and ProgressStrokeColor are only stored and
        /// no progress indicator is drawn, unlike Syncfusion's SfPullToRefresh.
        /// </summary>
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }
        public TransitionType TransitionMode { get; set; }
        public bool IsRefreshing { get; set; }

        public View PullableContent { get => Content; set => Content = value; }

        /// <summary>The user pulls the content down: refreshing starts.</summary>
        public void Pull()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, new RefreshingEventArgs());
        }
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    public enum AnimationMode
    {
        Zoom,
        ZoomOut,
        Fade,
        SlideOnLeft,
        SlideOnRight,
        SlideOnTop,
        SlideOnBottom,
        None
    }

    public enum AppearanceMode
    {
        OneButton,
        TwoButton
    }

    public class PopupStyle : Element
    {
        public static readonly BindableProperty OverlayColorProperty =
            BindableProperty.Create("OverlayColor", typeof(Color), typeof(PopupStyle), Color.Default);

        public double OverlayOpacity { get; set; }
    }

    public class PopupView : View
    {
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public bool IsFullScreen { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();
        public AnimationMode AnimationMode { get; set; }
        public AppearanceMode AppearanceMode { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate FooterTemplate { get; set; }
        public int HeaderHeight { get; set; }
    }

    /// <summary>
    /// While open, the popup's header, content and footer are built from its templates and shown
    /// in Displayed; every open popup is listed in OpenPopups.
    /// </summary>
    public class SfPopupLayout : Grid
    {
        private static readonly List<SfPopupLayout> Opened = new List<SfPopupLayout>();
        private View _content;

        public PopupView PopupView { get; } = new PopupView();
        public bool StaysOpen { get; set; }
        public event EventHandler Closed;

        public static IReadOnlyList<SfPopupLayout> OpenPopups
        {
            get
            {
                lock (Opened)
                    return Opened.ToArray();
            }
        }

        public View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    Children.Remove(_content);
                _content = value;
                if (value != null)
                    Children.Insert(0, value);
            }
        }

        /// <summary>The popup as shown while it is open.</summary>
        public StackLayout Displayed { get; private set; }

        public bool IsOpen
        {
            get => Displayed != null;
            set
            {
                if (value)
                    Show();
                else
                    Dismiss();
            }
        }

        private static View Build(DataTemplate template, object context)
        {
            if (template == null)
                return null;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null && context != null)
                view.BindingContext = context;
            return view;
        }

        /// <summary>
        /// isFullScreen, IsFullScreen, AnimationMode and ShowCloseButton are ignored here;
        /// Syncfusion's Show can fill the screen and animates the popup.
        /// </summary>
        public void Show(bool isFullScreen = false)
        {
            if (Displayed != null)
                return;
            // The popup gets this layout as Parent but is not added to Children, so it is never
            // drawn; Syncfusion shows it over the page.
            var shown = new StackLayout { Parent = this };
            // A missing template adds nothing, where Syncfusion shows its default header title and
            // footer buttons set by AppearanceMode.
            foreach (var (template, visible) in new[] { (PopupView.HeaderTemplate, PopupView.ShowHeader), (PopupView.ContentTemplate, true), (PopupView.FooterTemplate, PopupView.ShowFooter) })
                if (visible && Build(template, BindingContext) is View view)
                    shown.Children.Add(view);
            Displayed = shown;
            lock (Opened)
                Opened.Add(this);
        }

        public void Dismiss()
        {
            if (Displayed == null)
                return;
            Displayed = null;
            lock (Opened)
                Opened.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.XForms.Accordion
{
    public enum ExpandMode
    {
        Single,
        SingleOrNone,
        Multiple,
        MultipleOrNone
    }

    public class AccordionItem : StackLayout
    {
        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create("HeaderBackgroundColor", typeof(Color), typeof(AccordionItem), Color.Default);
        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create("IconColor", typeof(Color), typeof(AccordionItem), Color.Default);

        private readonly ContentView _header = new ContentView();
        private readonly ContentView _content = new ContentView { IsVisible = false };

        public AccordionItem()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            _header.GestureRecognizers.Add(tap);
            Children.Add(_header);
            Children.Add(_content);
        }

        public View Header { get => _header.Content; set => _header.Content = value; }
        public View Content { get => _content.Content; set => _content.Content = value; }

        public bool IsExpanded
        {
            get => _content.IsVisible;
            set => _content.IsVisible = value;
        }
    }

    public class SfAccordion : StackLayout
    {
        public SfAccordion()
        {
            Items.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                foreach (var item in Items)
                    Children.Add(item);
            };
        }

        /// <summary>
        /// ExpandMode is only stored: each item expands and collapses alone, so Single does not
        /// collapse the others as in Syncfusion's SfAccordion.
        /// </summary>
        public ExpandMode ExpandMode { get; set; }

        public ObservableCollection<AccordionItem> Items { get; } = new ObservableCollection<AccordionItem>();
    }
}
