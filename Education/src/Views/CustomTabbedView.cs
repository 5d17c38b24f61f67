/*
 * Shows one tab page at a time inside a fixed layout and swaps it by setting the RealContent
 * bindable property, which an inner ContentView is bound to. Most pages are created on first use
 * and kept in fields, so returning to a tab reuses the same instance; the calendar page is rebuilt
 * when a date or appointment is passed in. Each switch updates the owning MainPage's title, QR
 * button and back button, then calls OnResume on the new page. A load counter, changed only on the
 * main thread, keeps the progress bar visible while loads are pending.
 */
using System;
using Education.CustomControls;
using Education.Localization;
using Education.Pages;
using Education.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Education.Views
{
    public class CustomTabbedView : ContentView
    {
        /// <summary>
        /// The default is an empty ContentView, so RealContent is non-null before the first switch
        /// and its type never matches a tab type.
        /// </summary>
        public static readonly BindableProperty RealContentProperty = BindableProperty.Create("RealContent", typeof(View), typeof(CustomTabbedView), new ContentView());

        public View RealContent
        {
            get { return (View)GetValue(RealContentProperty); }
            set { SetValue(RealContentProperty, value); }
        }


        /// <summary>
        /// Cached page instances, filled in by SwitchContentView the first time each tab is
        /// selected.
        /// </summary>
        private View messageView;
        private View updateView;
        private View dashView;
        private View settingsView;
        private View absencesView;
        private CalendarView calendarView;
        /// <summary>
        /// Overlaid across the top of the page content rather than given its own row.
        /// </summary>
        private readonly IndeterminateProgressBar progressBar;
        private readonly MainPage parent;
        public CustomTabbedView(MainPage parent)
        {
            this.parent = parent;

            var mainContent = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Binding the inner view to RealContent means setting the property alone is enough to
            // change what is displayed.
            mainContent.SetBinding(ContentView.ContentProperty, new Binding
            {
                Path = nameof(RealContent),
                Source = this
            });

            Padding = 0;

            progressBar = new IndeterminateProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = 0,
                HeightRequest = Device.RuntimePlatform == Device.Android? 10:5,

            };

            // Three rows: row 0 is sized to its content and never gets a child here, row 1 takes
            // the remaining height for the page, and row 2 holds the divider line.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Auto)
                    }
                }
            };

            var lineView = new Grid
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = 0
            };

            // The divider colour follows the system light or dark theme, using both colours from
            // the app configuration.
            lineView.SetAppThemeColor(Grid.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Indicator),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Indicator));

            grid.Children.Add(mainContent, 0, 1);
            grid.Children.Add(lineView, 0, 2);

            // A single-cell grid stacks its children, so the progress bar, added second, is drawn
            // over the top edge of the content grid.
            var grid2 = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            grid2.Children.Add(grid);
            grid2.Children.Add(progressBar);
            Content = grid2;
            // Runs after Content is set. Because RealContent still holds the default ContentView,
            // the type check fails and the dashboard is built and shown.
            SwitchContentView(typeof(DashboardView), AppResources.Dashboard);
        }

        
        /// <summary>
        /// Sets visibility directly without touching loadCount, so a later AddLoadCount or
        /// SubLoadCount can override it.
        /// </summary>
        public void ShowLoading(bool show)
        {
            if (progressBar != null)
                progressBar.IsVisible = show;
        }

        public void AddLoadCount(int count = 1)
        {
            // Changes are queued onto the main thread, so calls from background work update the
            // counter and bar one at a time. Example: two adds and one subtract leave count 1 and
            // the bar visible; one more subtract brings it to 0 and hides it.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadCount += count;
                if (progressBar != null)
                    progressBar.IsVisible = true;
            });

        }

        public void SubLoadCount(int count = 1)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loadCount -= count;
                // Uses <= 0, so a subtract that takes the count below zero still hides the bar.
                if (loadCount <= 0 && progressBar != null)
                    progressBar.IsVisible = false;
            });
        }

        private void SetActinBarTitle(string title)
        {
            parent.title.Text = title;
        }
        private void SetQrCodeButtoninBar(bool showQRCodeScan)
        {
            parent.buttonQRCode.IsVisible = showQRCodeScan;
        }


        public void RefreshCurrentView()
        {
            (RealContent as TabContentView).RefreshContent();
        }


        private int loadCount;

        /// <summary>
        /// Unlike SwitchContentView, a calendar chosen here is always built fresh with the given
        /// appointment and replaces the cached one. If the calendar is already shown, the
        /// appointment is not applied and the page is only resumed.
        /// </summary>
        public void SwitchToCalendarView(Type type, string title, AppointmentBase appointmentBase)
        {
            var realType = RealContent?.GetType();

            if (!type.Equals(realType))
            {
                if (type == typeof(CalendarView))
                {
                    calendarView = new CalendarView(this, appointmentBase);
                    RealContent = calendarView;
                }

                try
                {
                    // Back is enabled on every page except the dashboard. A failure here is
                    // reported to App Center and the switch continues.
                    parent.EnableBackButton(type != typeof(DashboardView));
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

                SetActinBarTitle(title);
                SetQrCodeButtoninBar(false);
                CallOnResume();
            }
            else
            {
                if (type == typeof(CalendarView))
                {
                    CallOnResume();
                }
            }

        }




        /// <summary>
        /// The type argument is compared with the runtime type of the current page, so selecting
        /// the tab already shown skips rebuilding.
        /// </summary>
        public void SwitchContentView(Type type, string title, DateTime? dateTime = null)
        {
            try
            {
                var realType = RealContent?.GetType();

                // Title and QR button are set before the type check, so reselecting the current
                // tab still refreshes the bar. The QR button shows on the dashboard only.
                SetActinBarTitle(title);
                SetQrCodeButtoninBar(type == typeof(DashboardView));
                if (!type.Equals(realType))
                {
                    if (type == typeof(MessageView))
                    {
                        if (messageView == null)
                        {
                            messageView = new MessageView(this);
                        }

                        RealContent = messageView;
                    }
                    else if (type == typeof(CalendarView))
                    {
                        // The cached calendar is reused unless a real date is given. Example: a
                        // null date keeps the existing page, while a specific date replaces it
                        // with a new one opened on that date.
                        if (calendarView == null)
                        {
                            calendarView = new CalendarView(this, dateTime);
                        }
                        else if (dateTime != null && dateTime != DateTime.MinValue)
                        {
                            calendarView = new CalendarView(this, dateTime);
                        }

                        RealContent = calendarView;
                    }
                    else if (type == typeof(AbsencesView))
                    {
                        if (absencesView == null)
                        {
                            absencesView = new AbsencesView(this);
                        }

                        RealContent = absencesView;
                    }
                    else if (type == typeof(UpdateView))
                    {
                        if (updateView == null)
                        {
                            updateView = new UpdateView(this);
                        }

                        RealContent = updateView;
                    }
                    else if (type == typeof(SettingsView))
                    {
                        if (settingsView == null)
                        {
                            settingsView = new SettingsView(this);
                        }

                        RealContent = settingsView;
                    }
                    else
                    {
                        // Any type not matched above falls through to the dashboard.
                        if (dashView == null)
                        {
                            dashView = new DashboardView(this);
                        }
                        // Needed when an unmatched type reaches this branch: the check before the
                        // switch set the QR button from the requested type and hid it.
                        SetQrCodeButtoninBar(true);
                        RealContent = dashView;
                    }

                    try
                    {
                        parent.EnableBackButton(type != typeof(DashboardView));
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }

                    SetActinBarTitle(title);
                    CallOnResume();
                    
                }
                else
                {
                    // Reselecting the calendar resumes it again. Reselecting any other tab does
                    // nothing beyond the title and QR updates.
                    if (type == typeof(CalendarView))
                    {
                        CallOnResume();
                    }
                }
            }
            catch (Exception error)
            {
                // An exception anywhere in the switch is reported and swallowed, so the page
                // already set stays on screen.
                Crashes.TrackError(error);
            }


        }


        /// <summary>
        /// Resumes whichever page RealContent currently holds.
        /// </summary>
        public void CallOnResume()
        {
            (RealContent as TabContentView).OnResume();
        }

        /// <summary>
        /// Back always returns to the dashboard from any other page and does nothing when the
        /// dashboard is already shown.
        /// </summary>
        public void OnBackButtonPressed()
        {
            var type = RealContent?.GetType();
            if (type != typeof(DashboardView))
            {
                SwitchContentView(typeof(DashboardView), AppResources.Dashboard);
            }
        }
    }
}
