/*
 * Defines the app's buttons, each styled in its constructor from App.AppConfiguration, which reads
 * the config file on first access. Text, border and background colours are bound per theme with
 * SetAppThemeColor, so they follow changes of the device theme. A subclass picks a different style
 * by calling ApplyStyle again after the base constructor has applied the default one. The icon
 * buttons take image names instead of colours and keep a transparent background.
 */
using Xamarin.Forms;

namespace Education.Elements.Buttons
{
    /// <summary>
    /// The app's standard button, coloured from the configuration's default button style.
    /// </summary>
    public class eSDefaultButton : Button
    {
        /// <summary>
        /// Starts as true, so ApplyStyle gives every new button a border width of 1.
        /// </summary>
        private bool _hasBorder = true;
        private bool _transparentBackground;

        public eSDefaultButton()
        {
            ApplyStyle(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default,
                App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default);
        }

        protected void ApplyStyle(Configuration.SimpleButton light, Configuration.SimpleButton dark)
        {
            // Each colour is a hex string from the configuration. Light and dark values are bound
            // together, so the button changes colour with the theme without being rebuilt.
            this.SetAppThemeColor(TextColorProperty, Color.FromHex(light.Color), Color.FromHex(dark.Color));
            this.SetAppThemeColor(BorderColorProperty, Color.FromHex(light.BorderColor), Color.FromHex(dark.BorderColor));
            if (TransparentBackground)
                BackgroundColor = Color.Transparent;
            else
                this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(light.BackgroundColor), Color.FromHex(dark.BackgroundColor));
            BorderWidth = HasBorder ? 1 : 0;
        }

        public Thickness CustomMargin { get => Margin; set => Margin = value; }

        public Thickness CustomLabelMargin { get => Padding; set => Padding = value; }

        public bool HasBorder
        {
            get => _hasBorder;
            set
            {
                _hasBorder = value;
                // Sets the width at once. ApplyStyle reads the same field, so a later ApplyStyle
                // keeps this choice.
                BorderWidth = value ? 1 : 0;
            }
        }

        public bool TransparentBackground
        {
            get => _transparentBackground;
            set
            {
                _transparentBackground = value;
                // Only true changes the background; setting false leaves the current colour as it
                // is.
                if (value)
                    BackgroundColor = Color.Transparent;
            }
        }
    }

    /// <summary>
    /// A button that cancels, coloured from the configuration's abort button style.
    /// </summary>
    public class eSAbortButton : eSDefaultButton
    {
        public eSAbortButton()
        {
            // The base constructor has already applied the default style; this call overwrites its
            // colours with the abort style.
            ApplyStyle(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort,
                App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort);
        }
    }

    /// <summary>
    /// A button that closes a popup or page.
    /// </summary>
    public class eSCloseButton : ImageButton
    {
        public eSCloseButton()
        {
            // The configured icon name is converted to a file image source.
            Source = App.AppConfiguration.AppStyle.Icons.Close_Black.Name;
            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.End;
            HeightRequest = 25;
        }
    }

    /// <summary>
    /// A button that shows an icon, one for each theme.
    /// </summary>
    public class eSDefaultIconButton : ImageButton
    {
        private string _imageSourceLightMode;
        private string _imageSourceDarkMode;

        public string ImageSourceLightMode
        {
            get => _imageSourceLightMode;
            set
            {
                _imageSourceLightMode = value;
                UpdateSource();
            }
        }

        public string ImageSourceDarkMode
        {
            get => _imageSourceDarkMode;
            set
            {
                _imageSourceDarkMode = value;
                UpdateSource();
            }
        }

        public bool HasBorder
        {
            get => BorderWidth > 0;
            // There is no backing field: the state is read back from BorderWidth, so any nonzero
            // width counts as a border.
            set => BorderWidth = value ? 1 : 0;
        }

        public bool IsToolbarIcon { get; set; }

        private void UpdateSource()
        {
            // Runs on every setter and binds both images again. While no dark image is set, the
            // light image serves both themes.
            this.SetOnAppTheme<ImageSource>(SourceProperty, ImageSourceLightMode, ImageSourceDarkMode ?? ImageSourceLightMode);
            BackgroundColor = Color.Transparent;
        }
    }
}
