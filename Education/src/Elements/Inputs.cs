/*
 * Wraps Xamarin.Forms and Syncfusion input controls so pages share one look and one naming scheme
 * for tests. The entry controls take their colours from App.AppConfiguration's entry and check box
 * styles. Each control's StyleIdSuffix writes the same prefixed name into both StyleId and
 * AutomationId of its inner control. Controls that wrap an inner view pass IsEnabled on to it
 * through OnPropertyChanged. The date and time pickers mirror the inner picker's value in a
 * bindable property, in both directions, so pages can bind to it.
 */
using System;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Education.Elements.Inputs
{
    /// <summary>
    /// A text input with its caption above and a hint below, coloured from the configuration's
    /// entry style.
    /// </summary>
    public class eSInputField : ContentView
    {
        private readonly Label _caption = new Label();
        private readonly Entry _entry = new Entry();
        /// <summary>
        /// The hint is drawn smaller than the caption.
        /// </summary>
        private readonly Label _hint = new Label { FontSize = 12 };
        private readonly Grid _grid = new Grid { RowSpacing = 2 };

        public eSInputField()
        {
            var light = App.AppConfiguration.AppStyle.LightMode.Controls.Entry;
            var dark = App.AppConfiguration.AppStyle.DarkMode.Controls.Entry;
            // The entry's colours are bound per theme, so they switch with the device theme.
            _entry.SetAppThemeColor(Entry.TextColorProperty, Color.FromHex(light.Color), Color.FromHex(dark.Color));
            _entry.SetAppThemeColor(Entry.PlaceholderColorProperty, Color.FromHex(light.PlaceholderColor), Color.FromHex(dark.PlaceholderColor));
            _entry.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(light.BackgroundColor), Color.FromHex(dark.BackgroundColor));
            // The caption uses the unfocused colour, and the hint reuses the placeholder colour.
            _caption.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(light.UnfocusedColor), Color.FromHex(dark.UnfocusedColor));
            _hint.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(light.PlaceholderColor), Color.FromHex(dark.PlaceholderColor));
            // Rows from top to bottom: caption in row 0, entry in row 1, hint in row 2.
            _grid.Children.Add(_caption, 0, 0);
            _grid.Children.Add(_entry, 0, 1);
            _grid.Children.Add(_hint, 0, 2);
            Content = _grid;
        }

        public string StyleIdSuffix
        {
            get => _entry.StyleId;
            // Setting "email" stores "inputfield_email" in both ids. The getter returns that full
            // prefixed string, not the suffix that was set.
            set => _entry.StyleId = _entry.AutomationId = "inputfield_" + value;
        }

        public string Caption { get => _caption.Text; set => _caption.Text = value; }
        public string Placeholder { get => _entry.Placeholder; set => _entry.Placeholder = value; }
        public string Hint { get => _hint.Text; set => _hint.Text = value; }
        public Keyboard Keyboard { get => _entry.Keyboard; set => _entry.Keyboard = value; }
        public bool IsPassword { get => _entry.IsPassword; set => _entry.IsPassword = value; }
        public Thickness GridMargin { get => _grid.Margin; set => _grid.Margin = value; }
        public string InputText { get => _entry.Text; set => _entry.Text = value; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The container's enabled state does not reach the entry by itself, so it is copied on
            // each change.
            if (propertyName == IsEnabledProperty.PropertyName)
                _entry.IsEnabled = IsEnabled;
        }
    }

    /// <summary>
    /// A check box coloured from the configuration's check box style.
    /// </summary>
    public class eSCheckbox : SfCheckBox
    {
        public eSCheckbox()
        {
            var light = App.AppConfiguration.AppStyle.LightMode.Controls.CheckBox;
            // Uses only the light-mode check box style. The colours are set once here and are not
            // bound to the theme.
            CheckedColor = Color.FromHex(light.CheckedColor);
            UncheckedColor = Color.FromHex(light.UncheckedColor);
            TickColor = Color.FromHex(light.TickColor);
            TextColor = Color.FromHex(light.TextColor);
        }

        public string StyleIdSuffix
        {
            get => StyleId;
            set => StyleId = AutomationId = "checkbox_" + value;
        }

        public Thickness CustomMargin { get => Margin; set => Margin = value; }
    }

    /// <summary>
    /// A switch with the configuration's colours; IsOn is that of its SwitchButton.
    /// </summary>
    public class eSSwitch : ContentView
    {
        public eSSwitch()
        {
            Content = SwitchButton;
        }

        public SfSwitch SwitchButton { get; } = new SfSwitch();

        public string StyleIdSuffix
        {
            get => SwitchButton.StyleId;
            set => SwitchButton.StyleId = SwitchButton.AutomationId = "switch_" + value;
        }

        public bool IsOn
        {
            // SfSwitch.IsOn is nullable, so an indeterminate null state reads as false.
            get => SwitchButton.IsOn == true;
            set => SwitchButton.IsOn = value;
        }
    }

    /// <summary>
    /// A date picker with its label; Date changes raise PropertyChanged.
    /// </summary>
    public class eSDatePicker : ContentView
    {
        /// <summary>
        /// DateTime.Today is taken once, when the static field is initialized, and stays the
        /// default for every instance. The callback runs only when the value actually changes,
        /// which ends the round trip with DateSelected.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(eSDatePicker), DateTime.Today,
                propertyChanged: (b, o, n) => ((eSDatePicker)b)._picker.Date = (DateTime)n);

        private readonly Label _label = new Label();
        private readonly DatePicker _picker = new DatePicker();

        public eSDatePicker()
        {
            // A date picked by the user flows into Date, and from there to any bindings on this
            // control.
            _picker.DateSelected += (s, e) => Date = e.NewDate;
            Content = new StackLayout { Spacing = 2, Children = { _label, _picker } };
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public string StyleIdSuffix
        {
            get => _picker.StyleId;
            set => _picker.StyleId = _picker.AutomationId = "datepicker_" + value;
        }

        /// <summary>Shows the date in its long form.</summary>
        public bool IsLong
        {
            // Uses the culture's standard date patterns: "D" is the long form and "d" the short
            // one. The getter is true only when Format is exactly "D".
            get => _picker.Format == "D";
            set => _picker.Format = value ? "D" : "d";
        }

        public string LabelText { get => _label.Text; set => _label.Text = value; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                _picker.IsEnabled = IsEnabled;
        }
    }

    /// <summary>
    /// A time picker with its caption; Time changes raise PropertyChanged.
    /// </summary>
    public class eSTimePicker : ContentView
    {
        /// <summary>
        /// The callback runs only on a real change, so copying the value into the inner picker does
        /// not loop back through the PropertyChanged handler.
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(eSTimePicker), TimeSpan.Zero,
                propertyChanged: (b, o, n) => ((eSTimePicker)b)._picker.Time = (TimeSpan)n);

        private readonly Label _caption = new Label();
        private readonly TimePicker _picker = new TimePicker();
        private readonly StackLayout _layout;

        public eSTimePicker()
        {
            // Watches the inner picker's Time property and copies each change into this control's
            // Time.
            _picker.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    Time = _picker.Time;
            };
            // The layout is kept in a field so that GridMargin can reach it later.
            Content = _layout = new StackLayout { Spacing = 2, Children = { _caption, _picker } };
        }

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public string StyleIdSuffix
        {
            get => _picker.StyleId;
            set => _picker.StyleId = _picker.AutomationId = "timepicker_" + value;
        }

        public string Caption { get => _caption.Text; set => _caption.Text = value; }

        public Thickness GridMargin { get => _layout.Margin; set => _layout.Margin = value; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                _picker.IsEnabled = IsEnabled;
        }
    }

    /// <summary>
    /// A text input layout around an input view.
    /// </summary>
    public class eSTextInputLayout : SfTextInputLayout
    {
        public string StyleIdSuffix
        {
            get => StyleId;
            // Setting "name" stores "textinputlayout_name" in both StyleId and AutomationId.
            set => StyleId = AutomationId = "textinputlayout_" + value;
        }
    }
}
