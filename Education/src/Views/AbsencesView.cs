/*
 * Builds a tab page that lists the user's absences grouped by month, with a header button that
 * fetches absence reasons for a creation popup and a pull-to-refresh wrapper. Refresh runs on
 * resume or on a pull. It first awaits the allowed look-ahead in weeks (maxRange). It then loads
 * the window from the first day of the current month to thirteen months later and resets the
 * paging flags. When the list view asks for more items, the window grows by another thirteen
 * months and the whole list is reloaded at the previous scroll offset. Size changes recompute
 * column widths, swipe offset and the empty-label margin, and rebuild the item template.
 */
using System;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using Education.VOs;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Education.Elements.Buttons;
using Education.Localization;
using Education.Interfaces;
using Education.DataController;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.PopupLayout;
using Education.Pages.PopUps;
using Syncfusion.SfPullToRefresh.XForms;
using Microsoft.AppCenter.Crashes;
using Education.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Education.Views
{
    /// <summary>
    /// Handlet die Ansicht für die Abwesenheitenübersicht.
    /// </summary>
    public class AbsencesView : TabContentView, IDisposable
    {
        #region fields

        /// <summary>
        /// Referenz auf übergeordnete Ansicht, in der diese Ansicht enthalten ist
        /// </summary>
        CustomTabbedView _parent;

        /// <summary>
        /// ListView in das die Abwesenheiten gefüllt werden.
        /// </summary>
        SfListView listView;

        /// <summary>
        /// Grid in das die Abwesenheiten gefüllt werden.
        /// </summary>
        Grid absencesGrid;

        /// <summary>
        /// PullToRefreshComponent für ListView Neu-Laden
        /// </summary>
        SfPullToRefresh pullToRefresh;

        /// <summary>
        /// Label zur Anzeige kein Eintrag vorhande
        /// </summary>
        Label noEntries;

        /// <summary>
        /// Inhalt für Pull-To-Refresh
        /// </summary>
        Grid pullableContent = new Grid();

        // Inltialisierung columns mit platformspezifischen Größen
        int column1 = Device.RuntimePlatform == Device.Android ? 80 : 85;

        /// <summary>
        /// Widths of the date and time columns of each row. ItemTemplate reads both fields whenever
        /// it creates a row view, so new values only reach the screen after the template is
        /// reassigned, as AbsencesView_SizeChanged does at its end.
        /// </summary>
        int column2 = Device.RuntimePlatform == Device.Android ? 80 : 85;

        /// <summary>
        /// Popup zur Anzeige falsches Datum
        /// </summary>
        SfPopupLayout popupLayoutDate;

        /// <summary>
        /// liste der abwesenheiten
        /// </summary>
        ObservableCollection<Absence> absences = new ObservableCollection<Absence>();

        /// <summary>
        /// Data-Property für Items für ListView
        /// </summary>
        IEnumerable<Absence> data;

        // Datums-Zeitraum, für den Abwesenheiten sichtbar sind.
        readonly DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        /// <summary>
        /// Last day of the loaded window. Refresh sets it to start plus timeRange months minus one
        /// day, so a start on the first of a month gives the last day of the same month one year
        /// later. LoadMoreItemsAsync then pushes it further by the same step.
        /// </summary>
        DateTime end;

        /// <summary>
        /// Gibt an, ob noch weitere Elemente geladen werden können.
        /// </summary>
        bool loadMore = true;

        /// <summary>
        /// Number of months added to the window by Refresh and again by each load-more step.
        /// </summary>
        readonly int timeRange = 13; // In Monate
        /// <summary>
        /// Stays true from Refresh until the first load-more has finished; while it is true,
        /// LoadMoreItemsAsync does not restore the saved scroll offset.
        /// </summary>
        bool loadFirstTime = true;

        // Maximale Zeit in Wochen an die man im Voraus wechseln kann
        int maxRange;

        #endregion

        #region constructors
        /// <summary>
        /// Initialisiert Viewelemente und Grids.
        /// </summary>
        /// <param name="parent">Parent-Referenz</param>
        public AbsencesView(CustomTabbedView parent)
        {
            // The constructor builds the whole layout but loads no absences; the only data request
            // started here is the one for the look-ahead period.
            SetupView(parent);
        }
        #endregion constructors

        #region methods

        /// <summary>
        /// erstellt die View zur Anzeige der Abwesenheiten.
        /// </summary>
        /// <param name="parent">Parent-Referenz</param>
        private void SetupView(CustomTabbedView parent)
        {
            // Not awaited here; the refresh on resume awaits it before the first load.
            _ = SetMaxRange();
            _parent = parent;

            this.StyleId = "absences_view";
            this.AutomationId = "absences_view";

            this.Title = AppResources.Absences;
            // Every themed colour in this view is given as a light and a dark hex value from the
            // app configuration, so the control follows the system theme.
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            this.Margin = new Thickness(10, 5, 10, 5);

            // Layout values that depend on orientation, platform and font scaling are recomputed
            // on every size change, so a rotation also updates the rows.
            this.SizeChanged += AbsencesView_SizeChanged;

            // Row 0 holds the header with the create button. Row 1 holds both the empty-state
            // label and the list, and LoadAbsences keeps exactly one of them visible.
            absencesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                BackgroundColor = Color.Transparent
            };

            // Hidden at first; LoadAbsences decides when it shows and switches its text between
            // the no-entries and the loading-error message.
            noEntries = new Label
            {
                Text = AppResources.no_dates,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false
            };

            noEntries.SetAppThemeColor(Label.TextColorProperty,
                                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));


            Grid grid = new Grid
            {
                StyleId = "absences_gridHeader",
                AutomationId = "absences_gridHeader",
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0, 15, 0, 15)
            };

            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.BackgroundColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.BackgroundColor));

            eSDefaultButton createAbsenceButton =
                new eSDefaultButton
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = AppResources.absence_new,
                    CustomLabelMargin = new Thickness(20, 0, 20, 0),
                    Command = new Command(async () =>
                        {
                            // The reasons are fetched again on every press, and the popup is
                            // constructed with this view and the fetched reasons.
                            IEnumerable<AbsenceReason> reasonList = await DataUiManager.Instance.GetAbsenceReasons();
                            CreateAbsencePopUp createAbsencePopUpView = new CreateAbsencePopUp(this, reasonList);
                        }
                    )
                };

            // On iOS the button's custom margin is cleared to zero.
            if (Device.RuntimePlatform == Device.iOS)
            {
                createAbsenceButton.CustomMargin = new Thickness(0, 0, 0, 0);
            }

            grid.Children.Add(createAbsenceButton, 0, 0);

            // The list starts hidden until LoadAbsences finds entries. With LoadMoreOption.Auto
            // the list view invokes LoadMoreItemsAsync by itself, gated by CanLoadMoreItems, which
            // returns the loadMore flag. Multiple selection is allowed, but groups cannot be
            // collapsed.
            listView = new SfListView
            {
                StyleId = "absences_listView",
                AutomationId = "absences_listView",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = ItemTemplate(),
                LayoutManager = new GridLayout
                {
                    SpanCount = 1
                },
                Margin = new Thickness(0, 0, 0, 15),
                IsVisible = false,
                AllowSwiping = false,
                LoadMoreOption = LoadMoreOption.Auto,
                LoadMoreCommand = new Command(LoadMoreItemsAsync, CanLoadMoreItems),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                GroupHeaderTemplate = GroupHeaderTemplate(),
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            listView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                 Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                 Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            // The Grid created at the field declaration is replaced here. From this point the
            // padding that AbsencesView_SizeChanged sets on pullableContent applies to the grid
            // holding the header and the list.
            pullableContent = absencesGrid;

            // The pull-to-refresh control wraps the whole content, so pulling anywhere on the
            // header or list starts Refresh through PullToRefresh_Refreshing.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "absences_pullToRefresh",
                AutomationId = "absences_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.Push,
                IsRefreshing = false,
                PullableContent = pullableContent
            };

            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty,
                                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            //Eigentliches Grid füllen
            absencesGrid.Children.Add(grid, 0, 0);
            // The label and the list share the cell in row 1 and overlap; only the visibility
            // flags set in LoadAbsences decide which one is seen.
            absencesGrid.Children.Add(noEntries, 0, 1);
            absencesGrid.Children.Add(listView, 0, 1);
            // The pull-to-refresh control becomes the root content; Dispose later clears it again.
            this.Content = pullToRefresh;
        }

        private void AbsencesView_SizeChanged(object sender, EventArgs e)
        {
            // On iOS in landscape, phones with a frameless display get 30 units of left padding.
            // Portrait resets the padding to zero, while landscape tablets and framed phones keep
            // whatever padding they already had.
            if (Device.RuntimePlatform == Device.iOS && pullableContent != null)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() &&
                        !(Device.Idiom == TargetIdiom.Tablet))
                    {
                        pullableContent.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    pullableContent.Padding = new Thickness(0, 0, 0, 0);
                }
            }

            // The size category from the platform service drives the Android swipe offset below,
            // so larger font settings get a wider swipe area.
            int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();


            if (Device.RuntimePlatform == Device.Android)
            {
                // Categories up to 3 give 120, and categories of 8 or more give 300. Between them
                // the formula gives 4 → 120 + 20·max(0,1) = 140, 5 → 180, 6 → 240 and 7 → 120 +
                // 20·9 = 300.
                if (sizeCategory < 4)
                {
                    listView.SwipeOffset = 120;
                }
                else if (sizeCategory > 3 && sizeCategory < 8)
                {
                    listView.SwipeOffset = 120 + (20 * Math.Max(3 * (sizeCategory - 4), 1));
                }
                else
                {
                    listView.SwipeOffset = 300;
                }

                // On Android a page height of 630 or less moves the empty label down 150 units;
                // every taller page gets 200.
                if (Application.Current.MainPage.Height <= 630)
                {
                    noEntries.Margin = new Thickness(0, 150, 0, 0);
                }
                else if (Application.Current.MainPage.Height <= 670)
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
                else
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
            }
            else
            {
                // On other platforms a page height up to 670 gives a top margin of 200, above 800
                // gives 275, and heights in between give 225.
                if (Application.Current.MainPage.Height <= 670)
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
                else if (Application.Current.MainPage.Height > 800)
                {
                    noEntries.Margin = new Thickness(0, 275, 0, 0);
                }
                else
                {
                    noEntries.Margin = new Thickness(0, 225, 0, 0);
                }
            }

            // Landscape or tablet layouts use wider fixed columns of 165 and 125. Otherwise the
            // platform defaults from the field initialisers are restored, so rotating back to
            // portrait shrinks them again.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape || Device.Idiom == TargetIdiom.Tablet)
            {
                column1 = 165;
                column2 = 125;
            }
            else
            {
                column1 = Device.RuntimePlatform == Device.Android ? 80 : 85;

                column2 = Device.RuntimePlatform == Device.Android ? 80 : 85;
            }

            // Assigning a new template makes the list build its rows again, which is the only way
            // the new column widths reach rows that already exist.
            listView.ItemTemplate = ItemTemplate();
        }

        /// <summary>
        /// Stores the look-ahead in weeks. On any failure the error goes to App Center and maxRange
        /// keeps its previous value, which is 0 before the first success. With 0, DateNotVisible
        /// flags every date after now, and load-more stops at the first step that brings no new
        /// entries.
        /// </summary>
        private async Task SetMaxRange()
        {
            try
            {
                maxRange = await DataUiManager.Instance.GetAbsencesPeriod();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Lädt die Abwesenheiten.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="bForceUpdate"></param>
        /// <returns></returns>
        private async Task LoadAbsences(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                await RefreshAbsences(start, end, bForceUpdate);

                // Only a true result replaces data with the cached absences from start and clears
                // ItemsSource. A false result, including an exception turned into false by
                // RefreshAbsences, leaves the previously loaded sequence in place.
                if (await RefreshAbsences(start, end, bForceUpdate))
                {
                    // Nach Aktualisierung die Daten je nach Zeitraum anschauen
                    // Für ListView muss das source gelöscht werden, ansonsten zeigt es beim 1. Ladevorgang die Daten in einem anderen
                    // Format an.
                    data = DataUiManager.Instance.Absences(start);
                    listView.ItemsSource = null;
                }

                // Each load builds a fresh collection from data, so the list always shows one full
                // snapshot from start rather than appended pages.
                absences = new ObservableCollection<Absence>();

                // data is null only when no refresh has yet returned true, for example a failing
                // first load; that case shows the loading-error text instead of the no-entries
                // text.
                if (data != null)
                {

                    foreach (Absence absence in data.ToList<Absence>())
                    {
                        absences.Add(absence);
                    }

                    if (absences.Count != 0)
                    {
                        listView.IsVisible = true;
                        noEntries.IsVisible = false;

                    }
                    else
                    {
                        noEntries.Text = AppResources.no_dates;
                        listView.IsVisible = false;
                        noEntries.IsVisible = true;
                    }

                }
                else
                {
                    noEntries.Text = AppResources.ErrorWhileLoading;
                    listView.IsVisible = false;
                    noEntries.IsVisible = true;
                }

                // The descriptors are cleared before they are added again, so repeated loads do
                // not stack duplicate sorting or grouping. Entries end up ordered by From and
                // grouped by month.
                listView.ItemsSource = absences;
                listView.DataSource.SortDescriptors.Clear();
                listView.DataSource.GroupDescriptors.Clear();
                listView.DataSource.SortDescriptors.Add(SortDescriptor());
                listView.DataSource.GroupDescriptors.Add(GroupDescriptor());
            }
            catch (Exception e)
            {
                // Any failure while filling the list goes to App Center; the visibility and items
                // already on screen stay as they were.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Abfrage, ob weitere Items zu laden sind
        /// </summary>
        /// <param name="arg">Parameter, der an die Abfrage mitgegeben wird.</param>
        /// <returns>Wert, der angibt, ob noch weitere Items geladen werden sollen.</returns>
        private bool CanLoadMoreItems(object arg)
        {
            // The argument is ignored; the list view calls this before each automatic invocation
            // of LoadMoreItemsAsync.
            return loadMore;
        }

        /// <summary>
        /// Aktion, die beim Nachladen der Items durchgeführt wird.
        /// </summary>
        private async void LoadMoreItemsAsync(object obj)
        {
            try
            {
                // The busy indicator stays visible for the whole reload.
                listView.IsBusy = true;

                // Anzahl an Einträgen, um zu wissen, wie mit validen Maximum umgegangen wird.
                int countBefore = absences.Count();

                // Scrollposition speichern um neue Liste an gleicher Position zu öffnen.
                double scrolledTo = listView.GetScrollView().ScrollY;

                // Erweitern der Zeitspanne für Datensatzermittlung
                end = end.AddMonths(timeRange).AddDays(-1);
                // LoadAbsences reloads everything from start up to the widened end with a forced
                // update and replaces the list source, so the list is rebuilt rather than
                // extended.
                await LoadAbsences(start, end, true);

                // Verschieben an die vorherige Stelle um flüssige Nachladen zu simulieren.
                if (!loadFirstTime)
                {
                    // The scroll offset is only restored after the first load-more following a
                    // Refresh.
                    listView.ScrollTo(scrolledTo, false);
                }

                // In the lines below, months is the span from start to end. After Refresh it is
                // 12, and after one load-more step it is 25. Loading continues while the last step
                // added entries or start plus months stays no later than start plus maxRange
                // weeks. For example, with maxRange 104 (728 days), 25 months is already further,
                // so loading stops at the first step that adds nothing.
                loadFirstTime = false;

                // Anzahl an Monaten
                int months = (12 * (end.Year - start.Year)) + end.Month - start.Month;

                // Noch Elemente im Nachstehenden Zeitraum zum Laden vorhanden?
                loadMore = countBefore != absences.Count() || DateTime.Compare(start.AddMonths(months), start.AddDays(maxRange * 7)) <= 0;

                // The busy indicator is cleared only on this path; an exception above goes
                // straight to the catch below.
                listView.IsBusy = false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Blendet einen Hinweis ein, wenn auf ein zu weit vorliegenes Datum gewechselt werden soll.
        /// </summary>
        /// <param name="referenceDate">Datum, anhand dessen eine Aussage getroffen werden soll.</param>
        public void DateNotVisible(DateTime? referenceDate)
        {
            // A null date, or one no later than now plus maxRange weeks, shows nothing. With
            // maxRange 4, a date more than 28 days ahead opens the notice; the comparison uses the
            // current time of day, not midnight.
            if (referenceDate != null)
            {
                if (DateTime.Compare(DateTime.Now.AddDays(maxRange * 7), (DateTime)referenceDate) < 0)
                {
                    // Each call builds a new popup and stores it in the field; the OK button reads
                    // that field when it is pressed.
                    popupLayoutDate = new SfPopupLayout();

                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        popupLayoutDate.PopupView.WidthRequest = 400;
                    }

                    // The size category scales the header height by 10 per step above 3, so
                    // category 5 gives 45 + 20 = 65 and categories up to 3 keep 45.
                    int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();

                    // Anpassen des Headers an skalierte Schriftgröße
                    popupLayoutDate.PopupView.HeaderHeight = 45 + (Math.Max(sizeCategory - 3, 0) * 10);

                    // The large top and bottom padding keeps the full-screen popup's visible area
                    // to a band in the middle of the screen.
                    popupLayoutDate.Padding = new Thickness(20, 200, 20, 200);

                    popupLayoutDate.PopupView.IsFullScreen = true;
                    popupLayoutDate.PopupView.ShowFooter = true;
                    popupLayoutDate.PopupView.ShowHeader = false;
                    popupLayoutDate.PopupView.ShowCloseButton = false;

                    popupLayoutDate.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

                    popupLayoutDate.PopupView.PopupStyle.OverlayOpacity = 0.7;
                    popupLayoutDate.PopupView.AnimationMode = AnimationMode.None;
                    // With the one-button appearance, the footer template below supplies the
                    // single OK button that closes the popup.
                    popupLayoutDate.PopupView.AppearanceMode = AppearanceMode.OneButton;

                    // The template is invoked by the popup when it lays out its footer, not here.
                    DataTemplate footerTemplate = new DataTemplate(() =>
                    {
                        Grid footerGrid = new Grid
                        {
                            StyleId = "absences_date_popup_footer",
                            AutomationId = "absences_date_popup_footer",
                            RowDefinitions =
                            {
                                new RowDefinition {Height = GridLength.Auto}
                            }
                        };

                        footerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


                        eSDefaultButton okButton = new eSDefaultButton
                        {
                            Text = AppResources.Ok,
                            TransparentBackground = true,
                            HasBorder = false,
                            Command = new Command(() =>
                            {
                                popupLayoutDate.Dismiss();
                            })
                        };

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            okButton.CustomMargin = new Thickness(0);
                        }

                        footerGrid.Children.Add(okButton);

                        return footerGrid;
                    });


                    // The content is a single label with the localised notice, themed like the
                    // list background.
                    DataTemplate contentTemplate = new DataTemplate(() =>
                    {

                        Grid contentGrid = new Grid
                        {
                            BackgroundColor = Color.Transparent,
                            Padding = new Thickness(20, 50, 20, 0)
                        };
                        contentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                        Label label = new Label
                        {
                            StyleId = "absences_notVisible_popup_content",
                            AutomationId = "absences_notVisible_popup_content",
                            BackgroundColor = Color.Transparent,
                            Text = AppResources.absence_not_visible,
                            VerticalOptions = LayoutOptions.Center,
                        };

                        label.SetAppThemeColor(Label.TextColorProperty,
                            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                        contentGrid.Children.Add(label, 0, 0);

                        return contentGrid;
                    });

                    popupLayoutDate.PopupView.FooterTemplate = footerTemplate;
                    popupLayoutDate.PopupView.ContentTemplate = contentTemplate;
                    // Show only takes effect after both templates are assigned.
                    popupLayoutDate.Show();
                }
            }
        }

        /// <summary>
        /// Versorgt das ListView mit neuen Items- und das ListView wird mit diesen Items aufgebaut.
        /// </summary>
        /// <param name="sender">sender als WaitView wird aber nicht benötigt.</param>
        /// <param name="args">eventArgs werden nicht benötigt.</param>
        public async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                // The handler is async void, so this catch is the only place an exception from
                // Refresh can be reported instead of escaping to the event caller.
                await Refresh();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Äquivalent zur XAML-Variante von ListView
        /// </summary>
        /// <returns></returns>
        private SortDescriptor SortDescriptor()
        {
            // Entries are sorted ascending by their From value; GroupDescriptor groups by the same
            // property.
            return new SortDescriptor
            {
                PropertyName = "From",
                Direction = ListSortDirection.Ascending
            };
        }

        private GroupDescriptor GroupDescriptor()
        {
            // The group key is the month name in the current culture, a space and the year, built
            // from From. Every item must be an Absence because the cast result is used without a
            // check. CustomAbsenceComparer decides the order of the groups.
            return new GroupDescriptor()
            {
                PropertyName = "From",
                KeySelector = (object obj) =>
                {
                    Absence absence = obj as Absence;
                    return absence.From.ToString("MMMM ") + absence.From.Year.ToString();
                },
                Comparer = new CustomAbsenceComparer()
            };
        }

        /// <summary>
        /// Legt die Darstellung der einzelnen Einträge fest.
        /// </summary>
        /// <returns>einzelner Eintrag</returns>
        private DataTemplate ItemTemplate()
        {
            // The lambda runs once per created row view and reads column1 and column2 at that
            // moment. Each row binds the Date, Time and Reason properties of its Absence and ends
            // with a thin separator.
            return new DataTemplate(() =>
            {

                Grid contentGrid = new Grid
                {
                    StyleId = "absences_listViewEntry",
                    AutomationId = "absences_listViewEntry",
                    RowDefinitions = {
                       new RowDefinition { Height = GridLength.Auto },
                       new RowDefinition { Height = GridLength.Auto }
                   },
                    Margin = new Thickness(10, 5, 10, 5)
                };

                contentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // The first two columns have fixed widths, and the reason column takes the
                // remaining space.
                Grid grid = new Grid
                {
                    ColumnDefinitions = {
                         new ColumnDefinition { Width = column1 },
                         new ColumnDefinition { Width = column2 },
                         new ColumnDefinition {Width = GridLength.Star}
                    },
                    Padding = new Thickness(0, 7, 0, 0)
                };



                Label labelDate = new Label
                {
                    StyleId = "absences_listViewEntry_date",
                    AutomationId = "absences_listViewEntry_date",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };

                labelDate.SetAppThemeColor(Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                labelDate.SetBinding(Label.TextProperty, new Binding("Date"));

                Label labelTime = new Label
                {
                    StyleId = "absences_listViewEntry_time",
                    AutomationId = "absences_listViewEntry_time",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };

                labelTime.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                labelTime.SetBinding(Label.TextProperty, new Binding("Time"));

                Label descriptionTime = new Label
                {
                    StyleId = "absences_listViewEntry_description",
                    AutomationId = "absences_listViewEntry_description",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                descriptionTime.SetAppThemeColor(Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // The reason is kept to one line and truncated at the end, so long texts never
                // change the row height.
                descriptionTime.SetBinding(Label.TextProperty, new Binding("Reason"));
                grid.Children.Add(labelDate, 0, 0);
                grid.Children.Add(labelTime, 1, 0);
                grid.Children.Add(descriptionTime, 2, 0);

                contentGrid.Children.Add(grid, 0, 0);

                // A 1-unit separator at 75% opacity sits in the second row, below each entry.
                BoxView boxView = new BoxView
                {
                    StyleId = "absences_listViewEntry_separator",
                    AutomationId = "absences_listViewEntry_separator",
                    HeightRequest = 1,
                    Opacity = 0.75,
                    Margin = new Thickness(0, 8, 0, 0)
                };

                boxView.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

                contentGrid.Children.Add(boxView, 0, 1);


                return contentGrid;
            });
        }

        private DataTemplate GroupHeaderTemplate()
        {
            // Each group header shows the Key produced by GroupDescriptor, that is the
            // month-and-year string.
            return new DataTemplate(() =>
            {
                Grid contentHeader = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                }
                };


                Label label = new Label
                {
                    StyleId = "absences_listView_groupHeader",
                    AutomationId = "absences_listView_groupHeader",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 15, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                label.SetAppThemeColor(Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                label.SetBinding(Label.TextProperty, new Binding("Key"));
                contentHeader.Children.Add(label);
                return contentHeader;
            });
        }

        /// <summary>
        /// Disposed das View, wenn es entfernt wird.
        /// </summary>
        public void Dispose()
        {
            // absencesGrid is set to null here, so a second call to Dispose does nothing.
            if (absencesGrid != null)
            {
                listView.Dispose();
                absencesGrid = null;
                this.Content = null;
            }
        }

        /// <summary>
        /// Refreshed die Abwesenheiten
        /// </summary>
        public override async void OnResume()
        {
            try
            {
                // Coming back to the tab always reloads with a forced update; like the pull
                // handler, this async void method reports failures instead of throwing.
                await Refresh();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Aktualisiert den Inhalt; für diese Ansicht ohne Funktion.
        /// </summary>
        public override void RefreshContent()
        {
        }

        /// <summary>
        /// Refreshed die anzuzeigenden Abwesenheiten
        /// </summary>
        /// <returns></returns>
        public async Task Refresh()
        {
            // The pull-to-refresh spinner is shown for the whole reload, whether it was started by
            // a pull or by OnResume.
            pullToRefresh.IsRefreshing = true;
            // The look-ahead is awaited before loading, so the later load-more decision and
            // DateNotVisible use the value that is current at that time.
            await SetMaxRange();

            // Alle Monate seit Refresh anzuzeigen
            end = start.AddMonths(timeRange).AddDays(-1);

            // The initial window is always loaded with a forced update, so the list reflects the
            // server state and not only cached data.
            await LoadAbsences(start, end, true);

            // Know/Reset um noch mehr neu zu laden, falls möglich.
            loadMore = true;
            loadFirstTime = true;

            // SetMaxRange and LoadAbsences catch their own errors, so this line is reached after
            // failed loads as well.
            pullToRefresh.IsRefreshing = false;
        }

        /// <summary>
        /// Aktualisiert die Items von der WebAPI
        /// </summary>
        /// <param name="bForceUpdate">Interner Flag der auf true gesetzt wird wenn die Items immer neu geladen werden sollen</param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private async Task<bool> RefreshAbsences(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                // Change notification is never requested from this view.
                bool bForceNotify = false;
                // The data manager's result is passed through unchanged, and a true result is what
                // lets LoadAbsences read new data.
                bool update = await DataUiManager.Instance.LoadAbsencesAsync(start, end, bForceUpdate, bForceNotify);

                return update;
            }
            catch (Exception)
            {
                // Any exception becomes false, so the caller keeps its previous data instead of
                // failing.
                return false;
            }
        }
        #endregion methods
    }
}
