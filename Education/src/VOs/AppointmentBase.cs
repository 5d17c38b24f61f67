/*
 * Wraps the app's appointment kinds (events, operations, practical training units, absences and
 * vacations) as Syncfusion calendar inline events. Each kind has a constructor that copies key,
 * times and description, fills the calendar's StartTime, EndTime, Subject and Color, and keeps the
 * source object in Data with a matching Type. Key, From and To each route to one of two
 * JSON-mapped backing properties chosen by Settings.UseECS, so the flag has to stay the same
 * between writing and reading a value. Data restores a typed object from raw JSON on first read,
 * and the string and colour properties derive display values from Type and the times.
 */
using System;
using Education.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Education.Localization;
using System.Threading;

namespace Education.VOs
{
    public class AppointmentBase : CalendarInlineEvent, IEquatable<AppointmentBase>
    {
        public DateTime Fetched { get; set; }

        /// <summary>
        /// Both key properties are serialized, under 'Key' and 'id'; writing through Key fills only
        /// the one chosen by Settings.UseECS, and the other keeps its default empty Guid.
        /// </summary>
        [JsonProperty("Key")]
        public Guid KeyOld { get; set; }
        [JsonProperty("id")]
        public Guid KeyECS { get; set; }

        /// <summary>
        /// JsonIgnore keeps the routed value out of the JSON so only the backing properties are
        /// written; toggling Settings.UseECS after a write makes Key return the other backing
        /// value.
        /// </summary>
        [JsonIgnore]
        public new Guid Key { get
            {
                if (Settings.UseECS)
                    return KeyECS;
                return KeyOld;
            } set
            {
                if (Settings.UseECS)
                    KeyECS = value;
                else
                    KeyOld = value;
            }
        }
        public Guid Contact { get; set; }
        public string Description
        {
            get; set;
        }

        /// <summary>
        /// Holds the source object, or a raw JObject after deserialization until the Data getter
        /// converts it.
        /// </summary>
        private object _data;

        /// <summary>
        /// From and To follow the same split as Key, under 'From'/'begin' and 'To'/'end'.
        /// </summary>
        [JsonProperty("From")]
        public DateTime FromOld { get; set; }
        [JsonProperty("begin")]
        public DateTime FromECS { get; set; }
        [JsonIgnore]
        public new DateTime From
        {
            get {
                if (Settings.UseECS)
                    return FromECS;
                return FromOld;
            } set {
                if (Settings.UseECS)
                    FromECS = value;
                else
                    FromOld = value;
            }
        }
        [JsonProperty("To")]
        public DateTime ToOld { get; set; }
        [JsonProperty("end")]
        public DateTime ToECS { get; set; }
        [JsonIgnore]
        public new DateTime To
        {
            get {
                if (Settings.UseECS)
                    return ToECS;
                return ToOld;
            } set {
                if (Settings.UseECS)
                    ToECS = value;
                else
                    ToOld = value;
            }
        }
        public string EventName
        {
            get;
            set;
        }

        public AppointmentBase()
        {

        }

        /// <summary>
        /// StartTime and EndTime feed the Syncfusion calendar while From and To keep the app's own
        /// values; the colour comes from the event entry of the dark or light app style, chosen by
        /// App.OSAppTheme.
        /// </summary>
        public AppointmentBase(Event e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.To;
            Type = AppointmentType.Event;
            Data = e;
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor);

            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;

        }


        /// <summary>
        /// Same mapping as the Event constructor, with Type Operation and the operation colours.
        /// </summary>
        public AppointmentBase(Operation e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.To;
            Type = AppointmentType.Operation;
            Data = e;
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Operation.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Operation.PrimaryColor);

            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;


        }

        /// <summary>
        /// When From and To fall on different calendar dates, EndTime is pulled back one day: a
        /// unit from day 1 08:00 to day 3 00:00 gets EndTime day 2 00:00, while To stays unchanged.
        /// </summary>
        public AppointmentBase(PracticalTrainingUnit e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.From.Date != e.To.Date ? e.To.AddDays(-1) : e.To;
            Type = AppointmentType.PracticalTrainingUnit;
            Data = e;
            Color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor);

            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;

        }

        /// <summary>
        /// Description takes the absence reason and the calendar colour is transparent;
        /// CategoryColor still returns the themed absence colour.
        /// </summary>
        public AppointmentBase(Absence e)
        {
            Key = e.Key;
            Description = e.Reason;
            From = e.From;
            StartTime = e.From;
            To = e.To;
            EndTime = e.To;
            Type = AppointmentType.Absence;
            Data = e;
            Color = Color.Transparent;

            EventName = e.DescriptionString;
            Subject = e.DescriptionString;
            Subsubject = e.SubsubjectString;
        }

        /// <summary>
        /// Fills only key, description, times, Type and Data; StartTime, EndTime, Color, EventName,
        /// Subject and Subsubject keep their defaults.
        /// </summary>
        public AppointmentBase(Vacation e)
        {
            Key = e.Key;
            Description = e.Description;
            From = e.From;
            To = e.To;
            Type = AppointmentType.Vacation;
            Data = e;
        }

        public object Data
        {
            get
            {
                // A JObject is converted to the class matching Type and stored back in _data, so
                // the conversion runs once; if no Type matches it stays a JObject, so Type has to
                // be set before Data is first read.
                if (_data != null && _data.GetType() == typeof(JObject))
                {
                    if (Type == AppointmentType.Event)
                        _data = ((JObject)_data).ToObject<Event>();
                    if (Type == AppointmentType.Operation)
                        _data = ((JObject)_data).ToObject<Operation>();
                    if (Type == AppointmentType.PracticalTrainingUnit)
                        _data = ((JObject)_data).ToObject<PracticalTrainingUnit>();
                    if (Type == AppointmentType.Absence)
                        _data = ((JObject)_data).ToObject<Absence>();
                    if (Type == AppointmentType.Vacation)
                        _data = ((JObject)_data).ToObject<Vacation>();
                }
                return _data;
            }
            set { _data = value; }
        }

        public AppointmentType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Absences count as all-day when From equals To exactly; every other type counts when To
        /// is exactly one day after From, e.g. 00:00 to 00:00 the next day, or 08:00 to 08:00 the
        /// next day.
        /// </summary>
        public bool IsAllDay
        {
            get
            {
                if (Type == AppointmentType.Absence)
                {
                    if (From.CompareTo(To) == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (From.CompareTo(To.AddDays(-1)) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HintAvailable { get
            {
                // Type is checked first, so the cast to Event is only attempted on event data; the
                // Data getter has already converted a raw JObject before the cast.
                return Type == AppointmentType.Event && Data != null && ((Event)Data).NoteAvailable;
            }
        }

        public string Subsubject
        {
            get;
            set;
        }

        private DateTime? _stime;
        private DateTime? STime { get { return _stime; } set { _stime = value; } }

        private DateTime? _etime;
        private DateTime? ETime { get { return _etime; } set { _etime = value; } }

        public string DateString
        {
            get {
                string str;

                var f = String.Empty;
                var t = String.Empty;

                // f and t hold day and month only, so the f == t tests below ignore the year.
                if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-")) // a bit hacky, okay
                {
                    f = From.ToString("dd.MM.");
                    t = To.ToString("dd.MM.");
                }
                else
                {
                    f = From.ToString("dd/MM");
                    t = To.ToString("dd/MM");
                }

                if (Type == AppointmentType.Event)
                {
                    // Events show only start and end times, without dates, even when they span
                    // days.
                    str = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                }
                else if (Type == AppointmentType.Operation)
                {
                    // Matching day and month shows one date; otherwise the result is 'f - t'.
                    if(f == t)
                    { 
                        str = f;
                    }
                    else
                    {
                        str = f + " - " + t;
                    }

                }
                else if (Type == AppointmentType.PracticalTrainingUnit)
                {
                    if (IsAllDay)
                    {
                        str = AppResources.all_day;
                    }
                    else
                    {
                        str = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                    }
                }
                else if (Type == AppointmentType.Absence)
                {
                    if (IsAllDay)
                    {
                        str = AppResources.all_day;
                    }
                    else
                    {
                        // Absences that are not all-day show times when both ends share a date and
                        // a day-month range otherwise.
                        if (From.Date == To.Date)
                        {
                            str = DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
                        }
                        else
                        {
                            str = f + " - " + t;
                        }
                    }
                }
                else
                {
                    // Vacations and any other type: the short date for a single day, a date-only
                    // range when both ends are at hour zero, otherwise date and time on each side.
                    if (From.Date == To.Date)
                    {
                        str = DateFormater.GetDate(From);
                    }
                    else
                    {
                        if (From.Hour == 0 && To.Hour == 0)
                        {
                            str = DateFormater.GetDate(From) + " - " + DateFormater.GetDate(To);
                        }
                        else
                        {
                            str = DateFormater.GetDateTime(From) + " - " + DateFormater.GetDateTime(To);
                        }
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Branches like DateString, but dates include a two-digit year, and times follow the start
        /// date after '  |  ' and end with AppResources.timesuffix.
        /// </summary>
        public string DateStringDashboard
        {
            get
            {
                string str;

                var f = String.Empty;
                var t = String.Empty;

                if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-")) // a bit hacky, okay
                {
                    f = From.ToString("dd.MM.yy");
                    t = To.ToString("dd.MM.yy");
                }
                else
                {
                    f = From.ToString("dd/MM/yy");
                    t = To.ToString("dd/MM/yy");
                }

                if (Type == AppointmentType.Event)
                {
                    str = f + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                }
                else if (Type == AppointmentType.Operation)
                {
                    if (f == t)
                    {
                        str = f;
                    }
                    else
                    {
                        str = f + " - " + t;
                    }

                }
                else if (Type == AppointmentType.PracticalTrainingUnit)
                {
                    if (IsAllDay)
                    {
                        str = f + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        str = f + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                    }
                }
                else if (Type == AppointmentType.Absence)
                {
                    if (IsAllDay)
                    {
                        str = f + "  |  " + AppResources.all_day;
                    }
                    else
                    {
                        if (From.Date == To.Date)
                        {
                            str = f + "  |  " + DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To) + " " + AppResources.timesuffix;
                        }
                        else
                        {
                            str = f + " - " + t;
                        }
                    }
                }
                else
                {
                    // Both inner branches give 'f - t'; a single day shows just f.
                    if (From.Date == To.Date)
                    {
                        str = f;
                    }
                    else
                    {
                        if (From.Hour == 0 && To.Hour == 0)
                        {
                            str = f + " - " + t;
                        }
                        else
                        {
                            str = f + " - " + t;
                        }
                    }
                }
                return str;
            }
        }

        public string CategoryString
        {
            get
            {
                // Localized group label per Type; any other value gets the literal 'Unknown',
                // which is not localized.
                switch (Type)
                {
                    case AppointmentType.Event:
                        return AppResources.AppointmentTypeEventGroup;
                    case AppointmentType.Operation:
                        return AppResources.AppointmentTypeOperationGroup;
                    case AppointmentType.PracticalTrainingUnit:
                        return AppResources.AppointmentTypePracticalTrainingUnitGroup;
                    case AppointmentType.Absence:
                        return AppResources.AppointmentTypeAbsenceGroup;
                    case AppointmentType.Vacation:
                        return AppResources.AppointmentTypeVacationGroup;
                }
                return "Unknown";
            }
        }

        public Xamarin.Forms.Color CategoryColor
        {
            get
            {
                // Themed primary colour for Event, Operation, PracticalTrainingUnit and Absence,
                // read from the dark or light app style by App.OSAppTheme; Vacation and any other
                // value return this parameterless Color.
                Xamarin.Forms.Color color = new Xamarin.Forms.Color();
                switch (Type)
                {
                    case AppointmentType.Event:
                        color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor);
                        break;
                    case AppointmentType.Operation:
                        color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Operation.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Operation.PrimaryColor);
                        break;
                    case AppointmentType.PracticalTrainingUnit:
                        color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor);
                        break;
                    case AppointmentType.Absence:
                        color = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Absence.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Absence.PrimaryColor);
                        break;
                }

                return color;
            }
        }

        public bool Equals(AppointmentBase other)
        {
            if (other is null)
                return false;

            // Times are compared after conversion to UTC, and Data with its own Equals, so two
            // wrappers match only if their source objects do.
            return DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime())
            && DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime())
            && string.Equals(Description, other.Description)
            && Equals(Contact, other.Contact)
            && Equals(Key, other.Key)
            && Equals(Data, other.Data);
        }


        /// <summary>
        /// Requires the exact same runtime type, so an AppointmentBase never equals an Absence with
        /// identical fields; the typed overload does the field comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals(obj as AppointmentBase);
        }

        /// <summary>
        /// Equal appointments have equal keys, so the key's hash fits Equals here and in the
        /// subclasses.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
