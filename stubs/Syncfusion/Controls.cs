// Stand-ins for Syncfusion's border, avatar view, barcode, combo box, text input layout and
// buttons: plain Xamarin.Forms views that keep and show what they are given.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    /// <summary>
    /// Border color, width and corner radius are only stored; nothing is drawn around the content,
    /// unlike Syncfusion's SfBorder.
    /// </summary>
    public class SfBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfBorder), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth { get; set; }

        public Thickness CornerRadius { get; set; }
    }
}

namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType
    {
        Default,
        Initials,
        AvatarCharacter,
        Custom,
        CustomImage,
        Group,
        GroupView,
        Image
    }

    public enum InitialsType
    {
        SingleCharacter,
        DoubleCharacter
    }

    /// <summary>Shows its image, or the initials of AvatarName when the content type asks for initials.</summary>
    public class SfAvatarView : Syncfusion.XForms.Border.SfBorder
    {
        public static readonly BindableProperty InitialsColorProperty =
            BindableProperty.Create("InitialsColor", typeof(Color), typeof(SfAvatarView), Color.Default);

        private ImageSource _imageSource;
        private ContentType _contentType;
        private InitialsType _initialsType;
        private string _avatarName;

        public ImageSource ImageSource { get => _imageSource; set { _imageSource = value; Update(); } }
        public ContentType ContentType { get => _contentType; set { _contentType = value; Update(); } }
        public InitialsType InitialsType { get => _initialsType; set { _initialsType = value; Update(); } }
        public string AvatarName { get => _avatarName; set { _avatarName = value; Update(); } }
        public string FontFamily { get; set; }

        /// <summary>
        /// Any content type but Initials shows ImageSource or nothing, and FontFamily and
        /// InitialsColor go unused; Syncfusion draws built-in characters for AvatarCharacter.
        /// </summary>
        private void Update()
        {
            if (ContentType == ContentType.Initials)
            {
                var words = (AvatarName ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var initials = InitialsType == InitialsType.SingleCharacter || words.Length < 2
                    ? string.Concat(words.Take(1).Select(w => w[0]))
                    : string.Concat(words.First()[0], words.Last()[0]);
                Content = new Label { Text = initials.ToUpperInvariant() };
            }
            else
                Content = ImageSource == null ? null : new Image { Source = ImageSource };
        }
    }
}

namespace Syncfusion.SfBarcode.XForms
{
    public enum BarcodeSymbolType
    {
        QRBarcode
    }

    public enum QRErrorCorrectionLevel
    {
        Low,
        Medium,
        Quartile,
        High
    }

    public enum QRInputMode
    {
        NumericMode,
        AlphaNumericMode,
        BinaryMode
    }

    public class SymbologySettings
    {
    }

    public class QRBarcodeSettings : SymbologySettings
    {
        public float XDimension { get; set; }
        public QRErrorCorrectionLevel ErrorCorrectionLevel { get; set; }
        public QRInputMode InputMode { get; set; }
    }

    /// <summary>A barcode of its text; the device host draws it.</summary>
    public class SfBarcode : View
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public BarcodeSymbolType Symbology { get; set; }
        public SymbologySettings SymbologySettings { get; set; }
    }
}

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>A picker over DataSource that shows the DisplayMemberPath of each item.</summary>
    public class SfComboBox : Picker
    {
        public static readonly BindableProperty DropDownBackgroundColorProperty =
            BindableProperty.Create("DropDownBackgroundColor", typeof(Color), typeof(SfComboBox), Color.Default);
        public static readonly BindableProperty DropDownTextColorProperty =
            BindableProperty.Create("DropDownTextColor", typeof(Color), typeof(SfComboBox), Color.Default);

        private string _displayMemberPath;

        public IEnumerable DataSource
        {
            get => ItemsSource;
            set => ItemsSource = value == null ? null : new ByReference(value.Cast<object>());
        }

        /// <summary>The items, found by reference: the selected item stays the one picked even when items are equal.</summary>
        private class ByReference : System.Collections.Generic.List<object>, IList
        {
            public ByReference(System.Collections.Generic.IEnumerable<object> items) : base(items)
            {
            }

            int IList.IndexOf(object value) => FindIndex(item => ReferenceEquals(item, value));
        }

        public string DisplayMemberPath
        {
            get => _displayMemberPath;
            set
            {
                _displayMemberPath = value;
                ItemDisplayBinding = new Binding(value);
            }
        }

        /// <summary>
        /// Only stored; the picker keeps its own list and behavior without them.
        /// </summary>
        public double DropDownTextSize { get; set; }
        public double MaximumDropDownHeight { get; set; }
        public double DropDownWidth { get; set; }
        public double TextSize { get => FontSize; set => FontSize = value; }
        public bool IsEditableMode { get; set; }
        public bool ShowClearButton { get; set; }

        /// <summary>The shown text of the selected item; empty text clears the selection.</summary>
        public string Text
        {
            get => SelectedIndex < 0 ? string.Empty : Items[SelectedIndex];
            set
            {
                // Non-empty text is ignored here; Syncfusion's SfComboBox shows it as its text.
                if (string.IsNullOrEmpty(value))
                    SelectedIndex = -1;
            }
        }
    }
}

namespace Syncfusion.XForms.TextInputLayout
{
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty ContainerBackgroundColorProperty =
            BindableProperty.Create("ContainerBackgroundColor", typeof(Color), typeof(SfTextInputLayout), Color.Default);

        /// <summary>
        /// Hint and helper text are only stored and not drawn with the input view, unlike
        /// Syncfusion's SfTextInputLayout.
        /// </summary>
        public bool ShowHint { get; set; }
        public bool ShowHelperText { get; set; }
        public string Hint { get; set; }
        public View InputView { get => Content; set => Content = value; }
        public Thickness InputViewPadding { get; set; }
    }
}

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A button that toggles IsChecked when tapped.</summary>
    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false);

        private readonly Label _label = new Label();

        public ToggleButton()
        {
            Content = _label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (IsEnabled)
                    IsChecked = IsChecked != true;
            };
            GestureRecognizers.Add(tap);
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text { get => _label.Text; set => _label.Text = value; }
    }

    public class SfCheckBox : ToggleButton
    {
        /// <summary>
        /// These colors are only stored: no box or tick is drawn and the label keeps its default
        /// text color, unlike Syncfusion's SfCheckBox.
        /// </summary>
        public Color CheckedColor { get; set; }
        public Color UncheckedColor { get; set; }
        public Color TickColor { get; set; }
        public Color TextColor { get; set; }
    }

    /// <summary>A switch that turns on and off when tapped.</summary>
    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false);

        public SfSwitch()
        {
            // No content is set, so nothing is drawn and taps only toggle IsOn; Syncfusion's
            // SfSwitch draws a track and thumb.
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (IsEnabled)
                    IsOn = IsOn != true;
            };
            GestureRecognizers.Add(tap);
        }

        public bool? IsOn
        {
            get => (bool?)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }
    }
}
