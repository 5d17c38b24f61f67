/*
 * Plain classes that mirror a JSON configuration document, with no logic of their own; the
 * Json.NET attributes on StatusBarColorType and AppCenterKeys show they are meant to be read and
 * written by Newtonsoft.Json. AppConfiguration is the root and splits into three parts: styling
 * (AppStyle), platform keys (AppCenterKeys) and environment settings (AppEnvironment). AppStyle
 * carries two complete AppTheme trees, one for light and one for dark mode. It also holds the
 * logos and icons that sit beside those two themes. Under Json.NET's default settings, a key
 * missing from the JSON leaves a reference property null, an int 0, a bool false and an enum at
 * its first member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Education.Configuration
{
    /// <summary>
    /// Root of the tree. Each branch is null unless the source JSON supplies it, so callers must
    /// check every level before reading deeper.
    /// </summary>
    public class AppConfiguration
    {
        public AppStyle AppStyle { get; set; }

        public AppCenterKeys AppCenterKeys { get; set; }

        public AppEnvironment AppEnvironment { get; set; }
    }
   
    /// <summary>
    /// Both values are plain strings with no format check here. An absent key leaves the property
    /// null.
    /// </summary>
    public class AppEnvironment
    {
        public string Server { get; set; }

        public string CacheKey { get; set; }
    }

    public class AppStyle
    {
        /// <summary>
        /// LightMode and DarkMode share the type AppTheme, so each mode must supply its own full
        /// set of global, toolbar, splash screen, colour, control and appointment settings. Nothing
        /// here falls back from one mode to the other.
        /// </summary>
        public AppTheme LightMode { get; set; }

        public AppTheme DarkMode { get; set; }

        /// <summary>
        /// Logos and icons sit on AppStyle rather than on AppTheme, so one set serves both modes.
        /// Logos still keep separate light and dark variants as distinct properties.
        /// </summary>
        public Logos Logos { get; set; }

        public Icons Icons { get; set; }
    }

    /// <summary>
    /// One AppTheme instance describes a single appearance mode. Every member is a nested object
    /// that stays null when its key is absent.
    /// </summary>
    public class AppTheme
    {
        public GlobalStyle Global { get; set; }

        public ToolbarStyle Toolbar { get; set; }

        public SplashscreenStyle Splashscreen { get; set; }

        public StandardColors StandardColors { get; set; }

        public Controls Controls { get; set; }

        public Appointments Appointments { get; set; }
    }

    /// <summary>
    /// Each appointment kind gets its own Appointment entry, each with its own enabled flag and
    /// colours.
    /// </summary>
    public class Appointments
    {
        public Appointment Message { get; set; }

        public Appointment Event { get; set; }

        public Appointment Operation { get; set; }

        public Appointment PracticalTrainingUnit { get; set; }

        public Appointment Absence { get; set; }
    }
    
    public class Logos
    {
        public SvgImage AboutLight { get; set; }

        public SvgImage AboutDark { get; set; }

        public SvgImage LoginLight { get; set; }

        public SvgImage LoginDark { get; set; }
    }

    public class Icons
    {
        public SimpleIcon ChevronRight_Black { get; set; }

        public SimpleIcon ChevronRight_Grey { get; set; }

        public SimpleIcon ChevronLeft_Black { get; set; }

        public SimpleIcon Close_Black { get; set; }

        public SimpleIcon Menu_White { get; set; }

        public SimpleIcon Dashboard_Black { get; set; }

        public SimpleIcon Dashboard_Orange { get; set; }

        public SimpleIcon Messages_Black { get; set; }

        public SimpleIcon Messages_Orange { get; set; }

        public SimpleIcon Calendar_Black { get; set; }

        public SimpleIcon Calendar_Orange { get; set; }

        public SimpleIcon Absences_Black { get; set; }

        public SimpleIcon Absences_Orange { get; set; }

        public SimpleIcon Absences_E7E7E7 { get; set; }

        public SimpleIcon Absences_Certificate_Black { get; set; }

        public SimpleIcon Absences_Camera_Black { get; set; }

        public SimpleIcon Absences_Certificate_Remove_Black { get; set; }

        public SimpleIcon Absences_Certificate_Show_Black { get; set; }

        public SimpleIcon Updates_Black { get; set; }

        public SimpleIcon Updates_Orange { get; set; }

        public SimpleIcon Settings_Black { get; set; }

        public SimpleIcon Settings_Orange { get; set; }

        public SimpleIcon Info_Black { get; set; }

        public SimpleIcon Info_White { get; set; }

        public SimpleIcon Logout_Black { get; set; }

        public SimpleIcon DatePicker_Black { get; set; }

        public SimpleIcon TimePicker_Black { get; set; }

        public SimpleIcon QRCode_Black { get; set; }

        public SimpleIcon QRCode_White { get; set; }

        public SimpleIcon Location_Grey { get; set; }

        public SimpleIcon Circle_Orange { get; set; }

        public SimpleIcon Attachment_Grey { get; set; }

        public SimpleIcon MessageUnread_White { get; set; }

        public SimpleIcon Bookmark_Orange { get; set; }

        /// <summary>
        /// Holds extra icons beyond the named properties above. It stays null, not empty, when the
        /// JSON has no such key.
        /// </summary>
        public List<SimpleIcon> Extensions { get; set; }
    }  
    
    public class Buttons
    {
        public SimpleButton Default { get; set; }

        public SimpleButton Abort { get; set; }

        public SimpleButton Danger { get; set; }

        public SimpleButton Edit { get; set; }
    }

    public class GlobalStyle
    {
        public string PrimaryColor { get; set; }
    }
 
    /// <summary>
    /// Groups colour strings into background, text and separator sets, all kept as raw strings
    /// without parsing or validation.
    /// </summary>
    public class StandardColors
    {
        public BackgroundColors Background { get; set; }

        public TextColors Text { get; set; }

        public SeparatorColors Separators { get; set; }
    }

    public class BackgroundColors
    {
        public string Primary { get; set; }

        public string Main { get; set; }

        public string Overlay { get; set; }

        public string Selection { get; set; }

        public string Indicator { get; set; }

        public string Cell { get; set; }
    }

    public class TextColors
    {
        public string Link { get; set; }

        public string Primary { get; set; }

        public string Secondary { get; set; }

        public string GreyLevel0 { get; set; }

        public string GreyLevel1 { get; set; }

        public string GreyLevel3 { get; set; }

        public string GreyLevel4 { get; set; }
    }

    public class SeparatorColors
    {
        public string Light { get; set; }

        public string Dark { get; set; }
    }

    /// <summary>
    /// Bundles the per-control colour settings. Buttons nests one level further, holding four
    /// SimpleButton variants.
    /// </summary>
    public class Controls
    {
        public SimpleSwitch Switch { get; set; }

        public SimpleEntry Entry { get; set; }

        public SimpleCheckBox CheckBox { get; set; }
        
        public Buttons Buttons { get; set; }
    }

    public class SimpleEntry
    {
        public string Color { get; set; }

        public string PlaceholderColor { get; set; }

        public string BackgroundColor { get; set; }

        public string FocusedColor { get; set; }

        public string UnfocusedColor { get; set; }
    }

    public class SimpleCheckBox
    {
        public string CheckedColor { get; set; }

        public string TextColor { get; set; }

        public string UncheckedColor { get; set; }

        public string TickColor { get; set; }
    }

    /// <summary>
    /// Pairs an icon name with a colour string. The named properties in Icons each hold one of
    /// these, so a colour variant of the same icon is a separate entry.
    /// </summary>
    public class SimpleIcon
    {
        public string Name { get; set; }

        public string Color { get; set; }
    }

    public class SimpleButton
    {
        public string BackgroundColor { get; set; }

        public string Color { get; set; }

        public string BorderColor { get; set; }
    }

    public class SimpleSwitch
    {
        public string SwitchThumbColor { get; set; }

        public string SwitchOffTrackColor { get; set; }

        public string SwitchOnTrackColor { get; set; }
    }
    
    public class Appointment
    {
        /// <summary>
        /// A bool with no default set, so an appointment kind whose JSON omits this key reads as
        /// disabled (false).
        /// </summary>
        public bool IsEnabled { get; set; }

        public string PrimaryColor { get; set; }

        public string BadgeColor { get; set; }
    }

    public class ToolbarStyle
    {
        public string StatusbarBackgroundColor { get; set; }

        /// <summary>
        /// Uses the enum below rather than a colour string. If the key is absent, the value is
        /// Dark, the enum's first member and value 0.
        /// </summary>
        public StatusBarColorType StatusbarTextColor { get; set; }

        public string ToolbarBackgroundColor { get; set; }
    }

    public class SplashscreenStyle
    {
        public string BackgroundColor { get; set; }
        
        /// <summary>
        /// Logo width and height are ints, so a missing key yields 0 rather than null.
        /// </summary>
        public int LogoWidth { get; set; }

        public int LogoHeight { get; set; }
    }

    /// <summary>
    /// Describes an SVG by name plus integer height and width. Absent dimensions read as 0.
    /// </summary>
    public class SvgImage
    {
        public string Name { get; set; }
        
        public int Height { get; set; }

        public int Width { get; set; }
    }

    /// <summary>
    /// With this converter the status bar text colour is written and read as its enum name
    /// ("Dark" or "Light") rather than as a number. A name that matches no member makes
    /// deserialization throw.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StatusBarColorType
    {
        Dark,

        Light
    }

    /// <summary>
    /// Holds one string key per mobile platform.
    /// </summary>
    public class AppCenterKeys
    {
        /// <summary>
        /// Maps the Ios property to the JSON key "iOS", which is also the name used when
        /// serializing.
        /// </summary>
        [JsonProperty(PropertyName = "iOS")]
        public string Ios { get; set; }

        public string Android { get; set; }
    }
}
