/*
 * Shows the details of one operation appointment: a coloured header with category, description and
 * sub-subject, a date block, an optional comment row that opens a popup with the comment rendered
 * as HTML, a facility row and a responsible-person row. The constructor takes the Operation out of
 * the appointment and calls Setup, which styles the page and runs SetContent. SetContent shows a
 * spinner, builds the layout through PullableContent and the Get* builders, fills the labels in
 * LoadData and then replaces the spinner with the finished layout. When Settings.UseECS is on, the
 * layout sits in a pull-to-refresh control whose handler reloads the operation by its key and
 * rebuilds everything, or leaves the page if nothing comes back. SizeChanged adjusts the content
 * padding on iOS and the comment popup size on phones.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Education;
using Education.Localization;
using Education.VOs;
using Education.DataController;
using Education.Interfaces;
using Education.Controls;
using Education.Helpers;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Syncfusion.ListView.XForms;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfPullToRefresh.XForms;
using Education.Elements.Buttons;

namespace Education.Pages.Appointment
{
	public class AppointmentDetailPageOperation : ContentPage
	{
		// layout
		Grid mainGrid = new Grid();
		/// <summary>
		/// Created only when Settings.UseECS is on; every SetContent run makes a new instance, and
		/// its Refreshing handler calls back into SetContent.
		/// </summary>
		SfPullToRefresh pullToRefresh;
		/// <summary>
		/// Built only inside GetComment, which runs only when the operation has a non-empty
		/// comment; it stays null otherwise, which is why the size handler checks it before use.
		/// </summary>
		SfPopupLayout popupLayout;
		/// <summary>
		/// Holds the content shown when Settings.UseECS is off; SetContent then points it at
		/// pullableContent and gives it the outer margin.
		/// </summary>
		Grid oldGrid;
		/// <summary>
		/// Root grid returned by PullableContent; the size handler changes its padding on iOS.
		/// </summary>
		Grid pullableContent;

		// data
		Operation _currentOperation;
		/// <summary>
		/// Category text taken from the appointment once in the constructor and written into the
		/// header by LoadData on every build.
		/// </summary>
		private readonly string appointmentType;
		/// <summary>
		/// These label fields get new instances each time PullableContent runs, so LoadData must
		/// run after the layout is built to fill the labels that are actually on screen.
		/// </summary>
		private Label labelAppointmentType;
		private Label labelSubject;
		private Label labelSubsubject;
		private Label date;
		private Label date2;
		private Label institution;
		private Label responsible;
		private Label comment;
		/// <summary>
		/// Key of the operation, kept so a refresh can reload the same operation through
		/// LoadAppointment.
		/// </summary>
		Guid appointmentId;
		/// <summary>
		/// Result of the last LoadAppointment call; the refresh handler copies it into
		/// _currentOperation on success and then clears it.
		/// </summary>
		Operation newOperation;

		public AppointmentDetailPageOperation(AppointmentBase appointment)
		{	
			// The same identifier goes into StyleId and AutomationId here and on the controls
			// below, giving UI automation a fixed handle for each element.
			this.StyleId = "appointment_operation_page";
			this.AutomationId = "appointment_operation_page";

			appointmentType = appointment.CategoryString;

			// The data is taken only when the appointment type is Operation and the runtime type
			// of Data is exactly Operation; the equality test does not match a subclass of
			// Operation.
			if (appointment.Type == AppointmentType.Operation && appointment.Data.GetType() == typeof(Operation))
			{
				_currentOperation = (Operation)appointment.Data;
			}

			// The key is stored before Setup so that later refreshes reload the same operation.
			appointmentId = _currentOperation.Key;

			// Setup is async void, so the constructor does not wait for it beyond its first
			// incomplete await, and errors inside it are logged rather than thrown here.
			Setup();

			// Each size change re-evaluates content padding and popup size against the current
			// orientation and device idiom.
			this.SizeChanged += AppointmentDetailPageOperation_SizeChanged;
		}

		void AppointmentDetailPageOperation_SizeChanged(object sender, EventArgs e)
		{
			// On iOS in landscape, frameless devices that are not tablets get 30 units of left
			// padding on the content; portrait resets the padding to zero, while landscape on
			// other devices leaves it as it was.
			if(Device.RuntimePlatform == Device.iOS)
			{
				if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
				{
					if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
					{
						pullableContent.Padding = new Thickness(30, 0, 0, 0);
					}
				}
				else
				{
					pullableContent.Padding = new Thickness(0, 0, 0, 0);
				}
			}
			// popup layout height

			if (popupLayout != null)
			{
				// Phones only: landscape gives the comment popup 600 wide by 300 high, portrait
				// 300 wide by 400 high. Tablets keep the 400 height and 400 width set in
				// GetComment.
				if (Device.Idiom != TargetIdiom.Tablet)
				{
					if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
					{
						popupLayout.PopupView.HeightRequest = 300;
						popupLayout.PopupView.WidthRequest = 600;
					}
					else
					{
						if (Device.Idiom != TargetIdiom.Tablet)
						{
							if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
							{
								popupLayout.PopupView.HeightRequest = 400;
								popupLayout.PopupView.WidthRequest = 300;
							}
						}
					}
				}
			}
		}

		async void Setup()
		{
			try
			{
				// An empty back-button title is set on this page, which the navigation bar uses
				// for the back button of pages pushed on top of it.
				NavigationPage.SetBackButtonTitle(this, "");
				Title = AppResources.details;
				// The page background follows the app theme, using the configured light and dark
				// hex colours.
				this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

				await SetContent();
			}
			catch (Exception ex)
			{
				// Any exception while building the page is reported to crash tracking and
				// swallowed; the page keeps whatever content had been set before the failure.
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Rebuilds the whole page from _currentOperation; it runs at first load and again after
		/// each successful refresh.
		/// </summary>
		async Task SetContent()
		{
			// loading indicator
			var loadingIndicator = new LoadMoreIndicator()
			{
				VerticalOptions = LayoutOptions.Center,
				IsRunning = true,
				IsVisible = true
			};
			loadingIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

			if (Device.RuntimePlatform == Device.Android)
			{
				// Android shows the indicator at half size.
				loadingIndicator.Scale = 0.5;
			}

			// The spinner is shown while the layout is built and filled, and is replaced at the
			// end of this method.
			Content = loadingIndicator;

			oldGrid = new Grid();

			// Builds a fresh layout and fresh label fields from _currentOperation; the comment row
			// and its popup exist only when the comment is non-empty.
			pullableContent = PullableContent();
			// With UseECS the layout is wrapped in a pull-to-refresh control that carries the
			// 10,10,10,15 margin; without it the grid itself becomes the content with the same
			// margin, and there is no refresh path.
			if (Settings.UseECS)
			{
				pullToRefresh = new SfPullToRefresh()
				{
					StyleId = "appointment_Operation_pullToRefresh",
					AutomationId = "appointment_Operation_pullToRefresh",
					Margin = new Thickness(10, 10, 10, 15),
					RefreshContentHeight = 50,
					RefreshContentWidth = 50,
					TransitionMode = TransitionType.SlideOnTop,
					IsRefreshing = false,
					PullableContent = pullableContent
				};
				pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
				// The handler is attached to the control created in this call, so each rebuild
				// wires up its own control.
				pullToRefresh.Refreshing += PullToRefresh_Refreshing;
			}
			else
			{
				oldGrid = pullableContent;
				oldGrid.Margin = new Thickness(10, 10, 10, 15);
			}

			// LoadData only writes text into the labels that PullableContent just created, so it
			// has to follow that call.
			await LoadData();

			// Content is switched only after the labels are filled, so the spinner covers the
			// filling step as well.
			if (Settings.UseECS)
			{
				Content = pullToRefresh;
			}
			else
			{
				Content = oldGrid;
			}
		}

		/// <summary>
		/// Reloads the operation by its stored key. On success the new data replaces
		/// _currentOperation and the whole page is rebuilt; if the load returns nothing, an alert
		/// says the date is not available and the page is popped. Exceptions are logged and the
		/// refresh spinner is stopped.
		/// </summary>
		async void PullToRefresh_Refreshing(object sender, EventArgs e)
		{
			try
			{
				pullToRefresh.IsRefreshing = true;
				var success = await LoadAppointment(appointmentId);

				if (success == true)
				{
					// The loaded operation is committed before SetContent, because every builder
					// and LoadData read _currentOperation.
					_currentOperation = newOperation;
					newOperation = null;

					await SetContent();
					// After SetContent the field refers to the newly built control, so this line
					// sets the flag on that instance.
					pullToRefresh.IsRefreshing = false;
				}
				else
				{
					pullToRefresh.IsRefreshing = false;

					await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
					// Leaves the page with animation once the alert has been closed.
					await Navigation.PopAsync(true);
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				pullToRefresh.IsRefreshing = false;
			}
		}

		/// <summary>
		/// Root grid: header in row 0 and a scroll view with the content blocks in row 1. Inside
		/// the scroll view the details block always comes first; with a comment the order is
		/// details, comment, facility, responsible in four rows, otherwise details, facility,
		/// responsible in three.
		/// </summary>
		private Grid PullableContent()
		{
			mainGrid = new Grid
			{
				BackgroundColor = Color.Transparent
			};
			mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

			var contentGrid = new Grid
			{
				BackgroundColor = Color.Transparent
			};

			contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

			mainGrid.Children.Add(GetHeader(), 0, 0);
			contentGrid.Children.Add(GetDetails(), 0, 0);

			if (string.IsNullOrEmpty(_currentOperation.Comment))
			{
				contentGrid.Children.Add(GetInstitution(), 0, 1);
				contentGrid.Children.Add(GetResponsible(), 0, 2);
			}
			else
			{
				// A fourth auto row is added so the comment can take row 1 and push facility and
				// responsible down to rows 2 and 3.
				contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

				contentGrid.Children.Add(GetComment(), 0, 1);
				contentGrid.Children.Add(GetInstitution(), 0, 2);
				contentGrid.Children.Add(GetResponsible(), 0, 3);
			}

			var scrollView = new ScrollView
			{
				Content = contentGrid
			};

			mainGrid.Children.Add(scrollView, 0, 1);

			return mainGrid;
		}

		/// <summary>
		/// Header block coloured with the configured operation appointment colour for each theme;
		/// its three labels get their text later in LoadData.
		/// </summary>
		private Grid GetHeader()
		{
			var headerGrid = new Grid
			{
				Padding = new Thickness(20, 20, 10, 20)
			};
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			// set the background colour as per Appointment type
			headerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
				Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Operation.PrimaryColor),
				Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Operation.PrimaryColor));

			var headerInnerGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			headerInnerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			headerInnerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			headerInnerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Category line: micro font, one line, cut off at the end when too long.
			labelAppointmentType = new Label
			{
				StyleId = "appointment_Operation_appointmentType",
				AutomationId = "appointment_Operation_appointmentType",
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(1, 0, 0, 0)
			};

			labelAppointmentType.SetAppThemeColor(Label.TextColorProperty,
				Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

			// The description gets up to two lines before truncation.
			labelSubject = new Label
			{
				StyleId = "appointment_Operation_subject",
				AutomationId = "appointment_Operation_subject",
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

			// A 20-unit top margin separates the sub-subject from the description.
			labelSubsubject = new Label
			{
				StyleId = "appointment_Operation_subsubject",
				AutomationId = "appointment_Operation_subsubject",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Margin = new Thickness(1, 20, 0, 0),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
			};

			labelSubsubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

			headerInnerGrid.Children.Add(labelAppointmentType, 0, 0);
			headerInnerGrid.Children.Add(labelSubject, 0, 1);
			headerInnerGrid.Children.Add(labelSubsubject, 0, 2);

			headerGrid.Children.Add(headerInnerGrid, 0, 0);

			return headerGrid;
		}

		/// <summary>
		/// Date block centred in a panel; LoadData puts the start date into the first label and,
		/// for ranges, the end date into the second.
		/// </summary>
		private Grid GetDetails()
		{
			var innerGridMarginTop = new Grid()
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(20, 15, 10, 15)
			};

			innerGridMarginTop.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var innerGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			date = new Label
			{
				StyleId = "appointment_Operation_date",
				AutomationId = "appointment_Operation_date",
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
			};

			date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			// Second date line: its -6 top margin pulls it up under the first, and it stays empty
			// when the operation starts and ends at the same value.
			date2 = new Label
			{
				StyleId = "appointment_singleAppointment_timespan",
				AutomationId = "appointment_singleAppointment_timespan",
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Margin = new Thickness(0, -6, 0, 0),
			};

			date2.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			innerGrid.Children.Add(date, 0, 0);
			innerGrid.Children.Add(date2, 0, 1);

			innerGridMarginTop.Children.Add(innerGrid, 0, 0);

			return innerGridMarginTop;
		}

		/// <summary>
		/// Comment block: a header, the comment cut to one line and a chevron; tapping anywhere in
		/// the block opens a popup with the full comment as HTML. This method also creates the
		/// popupLayout field.
		/// </summary>
		private Grid GetComment()
		{
			var outerGrid = new Grid()
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(20, 10, 10, 20)
			};

			outerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var innerGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var institutionHeader = new Label
			{
				StyleId = "appointment_operation_comment_header",
				AutomationId = "appointment_operation_comment_header",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Text = AppResources.Comment,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			institutionHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			// Two columns: the text takes the remaining width, the chevron a fixed 20 units.
			var innerGrid2 = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = new GridLength(20) }
				},
				BackgroundColor = Color.Transparent
			};

			comment = new Label
			{
				StyleId = "appointment_operation_comment",
				AutomationId = "appointment_operation_comment",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			comment.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			var image = new Image
			{
				StyleId = "appointment_operation_comment_chevron",
				AutomationId = "appointment_operation_comment_chevron",
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 16,
				HeightRequest = 16,
			};

			image.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

			if (Device.RuntimePlatform == Device.Android)
			{
				image.VerticalOptions = LayoutOptions.Center;
				image.Margin = new Thickness(0, 2, 0, 0);
			}
			else
			{
				image.VerticalOptions = LayoutOptions.Center;
			}

			innerGrid2.Children.Add(comment, 0, 0);
			innerGrid2.Children.Add(image, 1, 0);

			innerGrid.Children.Add(institutionHeader, 0, 0);
			innerGrid.Children.Add(innerGrid2, 0, 1);

			outerGrid.Children.Add(innerGrid, 0, 0);

			// The popup starts 400 high; tablets also get 400 width here, phones get width and
			// height from the size handler.
			popupLayout = new SfPopupLayout
			{
				PopupView =
				{
					HeightRequest = 400,
				}
			};

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				popupLayout.PopupView.WidthRequest = 400;
			}

			// Header height grows with the value from SizeCategory by 10 units per step above 3
			// and not at all at or below 3. For example 5 gives 45 + (5 - 3) * 10 = 65, while 2
			// gives Math.Max(-1, 0) = 0 extra, so 45.
			var headerHeight = 45;
			int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
			headerHeight += Math.Max(sizeCategory - 3, 0) * 10;
			popupLayout.PopupView.HeaderHeight = headerHeight;

			// The built-in footer and close button are hidden; the header template below supplies
			// its own close button.
			popupLayout.PopupView.ShowFooter = false;
			popupLayout.PopupView.ShowHeader = true;
			popupLayout.PopupView.ShowCloseButton = false;
			popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
			popupLayout.PopupView.AnimationMode = AnimationMode.None;

			popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

			// Header template: bold title on the left and a close button on the right that
			// dismisses the popup.
			var headerTemplate = new DataTemplate(() =>
			{
				var headerTemplateGrid = new Grid
				{
					Padding = new Thickness(15, 0, 5, 0),
					Margin = new Thickness(0, 0, 0, 0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

				headerTemplateGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

				var headerTemplateLabel = new Label
				{
					StyleId = "appointment_operation_comment_popup_header",
					AutomationId = "appointment_operation_comment_popup_header",
					Text = AppResources.Comment,
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					Margin = new Thickness(0, 15, 10, 0),
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.Center
				};

				headerTemplateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

				// iOS uses a top margin of 13 and no right margin instead of 15 and 10.
				if (Device.RuntimePlatform == Device.iOS)
				{
					headerTemplateLabel.Margin = new Thickness(0, 13, 0, 0);
				}

				var close = new eSCloseButton
				{
					Command = new Command(() => popupLayout.Dismiss()),
					Margin = new Thickness(0, 5, 0, 0),
				};

				headerTemplateGrid.Children.Add(headerTemplateLabel, 0, 0);
				headerTemplateGrid.Children.Add(close, 1, 0);

				return headerTemplateGrid;
			});

			popupLayout.PopupView.HeaderTemplate = headerTemplate;

			// The comment text is captured now; the template turns it into HTML each time it
			// builds the popup content.
			var template = GetWebViewTemplate(_currentOperation.Comment);
			popupLayout.PopupView.ContentTemplate = template;

			var tapGestureRecognizer = new TapGestureRecognizer();
			// Tapping anywhere in the comment block shows the popup.
			tapGestureRecognizer.Tapped += (sender, args) =>
			{
				popupLayout.Show(false);
			};
			outerGrid.GestureRecognizers.Add(tapGestureRecognizer);

			return outerGrid;
		}

		/// <summary>
		/// Returns a template that builds a web view showing the given text inside a theme-specific
		/// HTML page from the app's embedded resources, padded and placed on the theme's primary
		/// background.
		/// </summary>
		DataTemplate GetWebViewTemplate(string content)
		{
			return new DataTemplate(() =>
			{
				var source = "<WebView StyleId=\"appointment_operation_comment_popup_content\" AutomationId=\"appointment_operation_comment_popup_content\" BackgroundColor=\"Transparent\" MinimumHeightRequest=\"400\" Source=\"\" />";

				// The web view is created from an inline XAML string that sets its identifiers,
				// transparent background and 400 minimum height.
				var webView = new WebView().LoadFromXaml(source) as WebView;

				webView.VerticalOptions = LayoutOptions.FillAndExpand;
				webView.HorizontalOptions = LayoutOptions.FillAndExpand;

				// Links starting with "https" are handed to the system launcher and the in-view
				// navigation is cancelled, so the web view keeps showing the comment; other URLs
				// are not intercepted.
				webView.Navigating += (s, e) =>
				{
					var url = e.Url;
					if (url.StartsWith("https"))
					{
						// Exceptions caught here are reported to crash tracking; the navigation is
						// cancelled in both cases.
						try
						{
							Launcher.OpenAsync(new Uri(url));
						}
						catch (Exception ex)
						{
							Crashes.TrackError(ex);
						}

						e.Cancel = true;
					}
				};

				Assembly assembly = typeof(App).GetTypeInfo().Assembly;
				// The dark or light page is chosen from the app theme at the moment the template
				// builds its content, not when the template is created.
				Stream stream = App.OSAppTheme == OSAppTheme.Dark ? assembly.GetManifestResourceStream("Education.Html.Note_dark.html") : assembly.GetManifestResourceStream("Education.Html.Note_light.html");

				string text = string.Empty;
				using (var reader = new System.IO.StreamReader(stream))
				{
					text = reader.ReadToEnd();
				}

				// The resource text serves as the format string: the comment, converted by
				// StringHelper.ConvertTextToHtml, replaces its {0} placeholder, and any literal
				// braces in the resource must be doubled for string.Format to accept it.
				text = string.Format(text, StringHelper.ConvertTextToHtml(content));

				// The base URL from the platform IBaseUrl service is what relative references in
				// the page resolve against.
				HtmlWebViewSource htmlSource = new HtmlWebViewSource()
				{
					BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
					Html = text
				};

				webView.Source = htmlSource;

				var contentGrid = new StackLayout()
				{
					Padding = new Thickness(15, 10, 20, 10),
					Children = { webView }
				};
				contentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

				return contentGrid;
			});
		}

		/// <summary>
		/// Facility block: header and facility name; when the operation has a facility display
		/// name, a chevron is added and tapping the block opens a MapContentPage with the facility
		/// id and name.
		/// </summary>
		private Grid GetInstitution()
		{
			var outerGrid = new Grid()
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(20, 10, 10, 20)
			};

			outerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var innerGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var institutionHeader = new Label
			{
				StyleId = "appointment_Operation_institution_header",
				AutomationId = "appointment_Operation_institution_header",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Text = AppResources.Area,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			institutionHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			var innerGrid2 = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
				},
				BackgroundColor = Color.Transparent
			};

			institution = new Label
			{
				StyleId = "appointment_Operation_institution",
				AutomationId = "appointment_Operation_institution",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			institution.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			innerGrid2.Children.Add(institution, 0, 0);

			if (!string.IsNullOrEmpty(_currentOperation.FacilityDisplayname))
			{
				// A second 20-unit column for the chevron is added only in the linked case.
				innerGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

				var image = new Image
				{
					StyleId = "appointment_Operation_institution_chevron",
					AutomationId = "appointment_Operation_institution_chevron",
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 16,
					HeightRequest = 16,
				};

				image.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

				if (Device.RuntimePlatform == Device.Android)
				{
					image.VerticalOptions = LayoutOptions.Center;
					image.Margin = new Thickness(0, 2, 0, 0);
				}
				else
				{
					image.VerticalOptions = LayoutOptions.Center;
					image.Margin = new Thickness(0, 0, 0, 0);
				}

				innerGrid2.Children.Add(institution, 0, 0);
				innerGrid2.Children.Add(image, 1, 0);

				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += (sender, args) =>
				{
					// The page is pushed without awaiting, and the facility id is passed as a
					// string.
					Navigation.PushAsync(new MapContentPage(_currentOperation.FacilityEsId.ToString(), _currentOperation.FacilityDisplayname));
				};
				outerGrid.GestureRecognizers.Add(tapGestureRecognizer);
			}

			innerGrid.Children.Add(institutionHeader, 0, 0);
			innerGrid.Children.Add(innerGrid2, 0, 1);

			outerGrid.Children.Add(innerGrid, 0, 0);

			return outerGrid;
		}

		/// <summary>
		/// Responsible block: header and trainer name; when TrainerEsId is set and not Guid.Empty,
		/// a chevron is added and tapping the block opens a TrainerContentPage for the whole
		/// operation.
		/// </summary>
		private Grid GetResponsible()
		{
			var contentGrid = new Grid()
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(20, 10, 10, 20)
			};

			contentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var innerGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var responsibleHeader = new Label
			{
				StyleId = "appointment_Operation_responsible_header",
				AutomationId = "appointment_Operation_responsible_header",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Text = AppResources.Responsible,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			responsibleHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			var innerGrid2 = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star }
				},
				BackgroundColor = Color.Transparent
			};

			responsible = new Label
			{
				StyleId = "appointment_Operation_responsible",
				AutomationId = "appointment_Operation_responsible",
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			responsible.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			innerGrid2.Children.Add(responsible, 0, 0);

			if (_currentOperation.TrainerEsId != null && _currentOperation.TrainerEsId != Guid.Empty)
			{
				if (_currentOperation.TrainerEsId != null)
				{
					innerGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

					var image = new Image
					{
						StyleId = "appointment_Operation_responsible_chevron",
						AutomationId = "appointment_Operation_responsible_chevron",
						HorizontalOptions = LayoutOptions.End,
						WidthRequest = 16,
						HeightRequest = 16,
					};

					image.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

					if (Device.RuntimePlatform == Device.Android)
					{
						image.VerticalOptions = LayoutOptions.Center;
						image.Margin = new Thickness(0, 2, 0, 0);
					}
					else
					{
						image.VerticalOptions = LayoutOptions.Center;
						image.Margin = new Thickness(0, 0, 0, 0);
					}

					innerGrid2.Children.Add(responsible, 0, 0);
					innerGrid2.Children.Add(image, 1, 0);

					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (sender, args) =>
					{
						// _currentOperation is read when the tap happens, not when the handler is
						// attached.
						Navigation.PushAsync(new TrainerContentPage(_currentOperation));
					};
					contentGrid.GestureRecognizers.Add(tapGestureRecognizer);
				}
			}

			innerGrid.Children.Add(responsibleHeader, 0, 0);
			innerGrid.Children.Add(innerGrid2, 0, 1);

			contentGrid.Children.Add(innerGrid, 0, 0);

			return contentGrid;
		}

		/// <summary>
		/// Fetches the operation by key through DataUiManager and keeps it in newOperation; returns
		/// true when something came back and false for null. It leaves _currentOperation alone, so
		/// the caller decides when to switch.
		/// </summary>
		async Task<bool> LoadAppointment(Guid esid)
		{
			newOperation = await DataUiManager.Instance.LoadOperationAsync(esid);

			if (newOperation != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies values from _currentOperation into the labels built by PullableContent; nothing
		/// here awaits, so it finishes synchronously.
		/// </summary>
		async Task LoadData()
		{
			labelAppointmentType.Text = appointmentType;
			labelSubject.Text = _currentOperation.DescriptionString;
			labelSubsubject.Text = _currentOperation.SubsubjectString;

			// Equal start and end give a single line; otherwise the start line ends in " -" and
			// the end goes into the second label. Both use a long weekday, day, month name and
			// year pattern in the current culture.
			if (_currentOperation.From == _currentOperation.To)
			{
				date.Text = _currentOperation.From.ToString("dddd, dd. MMMM yyyy");
			}
			else
			{
				date.Text = _currentOperation.From.ToString("dddd, dd. MMMM yyyy ") + " -";
				date2.Text = _currentOperation.To.ToString("dddd, dd. MMMM yyyy ");
			}

			// An empty facility name shows "-", and that is also the case in which GetInstitution
			// adds no chevron or tap.
			if (!string.IsNullOrEmpty(_currentOperation.FacilityDisplayname))
			{
				institution.Text = _currentOperation.FacilityDisplayname;
			}
			else
			{
				institution.Text = "-";
			}

			// An empty trainer name shows "-"; the tap in GetResponsible depends on TrainerEsId,
			// not on this name.
			if (!string.IsNullOrEmpty(_currentOperation.TrainerDisplayname))
			{
				responsible.Text = _currentOperation.TrainerDisplayname;
			}
			else
			{
				responsible.Text = "-";
			}

			// The comment label is built only when PullableContent found a non-empty comment, so
			// the same test guards this write.
			if (!string.IsNullOrEmpty(_currentOperation.Comment))
			{
				comment.Text = _currentOperation.Comment;
			}
		}
	}
}
