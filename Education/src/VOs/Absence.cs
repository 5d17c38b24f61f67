/*
 * Models an absence read from JSON as an appointment with an all-day flag and a free-text reason.
 * DescriptionString, Time and Date turn these into display text, choosing a format from the flag
 * and from whether From equals To. Equality compares the UTC start and end, the reason, the key
 * and the flag, while the hash comes from the key alone.
 */
using Education.Helpers;
using Education.Localization;
using System;
using Newtonsoft.Json;
using Syncfusion.SfCalendar.XForms;
using System.Threading;

namespace Education.VOs
{
    public class Absence : AppointmentBase
    {
        /// <summary>
        /// Read from the JSON 'isAllDay' field and stored as given, unlike the computed IsAllDay of
        /// AppointmentBase; Time and Date branch on it.
        /// </summary>
        [JsonProperty("isAllDay")]
        public new bool isAllDay { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Falls back to the localized absence group label when Reason is null or empty.
        /// </summary>
        public string DescriptionString { get
            {
                var ret = AppResources.AppointmentTypeAbsenceGroup;
                if(!string.IsNullOrEmpty(Reason))
                {
                    ret = Reason;
                }
                return ret;
            }
        }
        public string SubsubjectString { get { return string.Empty; } }
        /// <summary>
        /// All-day with From equal to To gives the all-day label, all-day over a range gives an
        /// empty string, anything else gives a start-end time range; the setter discards values.
        /// </summary>
        public string Time { get {
                if(isAllDay)
                {
                    if (From.CompareTo(To) == 0)
                        return AppResources.all_day;
                }
                if (isAllDay)
                {
                    if (From.CompareTo(To) != 0)
                        return String.Empty;
                }

                return DateFormater.GetTime(From) + " - " + DateFormater.GetTime(To);
            } set { } 
        }
        /// <summary>
        /// Day and month are culture-dependent (dd.MM. for German cultures, dd/MM otherwise) plus
        /// the weekday abbreviation, as 'dd/MM (ddd)'; only an all-day absence whose ends differ
        /// shows both ends.
        /// </summary>
        public string Date { get {
                var f = String.Empty;
                var t = String.Empty;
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
                if (isAllDay)
                {
                    if (From.CompareTo(To) == 0)
                        return f + " (" + From.ToString("ddd") + ")";
                }
                if (isAllDay)
                {
                    if (From.CompareTo(To) != 0)
                        return f + " (" + From.ToString("ddd") + ")" + " - " +
                t + " (" + To.ToString("ddd") + ")";
                }

                return f +
                " (" + From.ToString("ddd") + ")";
            } set { }
        }
        /// <summary>
        /// Compares Reason and isAllDay where the base compares Description, Contact and Data;
        /// times are compared in UTC, so the same instant stored with a different Kind still
        /// matches.
        /// </summary>
        public bool Equals(Absence other)
        {
            if (other is null)
                return false;

            return DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime())
            && DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime())
            && string.Equals(Reason, other.Reason)
            && Equals(Key, other.Key)
            && Equals(isAllDay, other.isAllDay);
        }


        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals(obj as Absence);
        }

        /// <summary>
        /// The key's hash from AppointmentBase, so equal absences hash alike in sets and
        /// dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
