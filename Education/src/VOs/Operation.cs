/*
 * Holds one operation appointment on top of AppointmentBase, with trainer, facility and course
 * data read from either of two JSON shapes; each facade picks its source by Settings.UseECS when
 * read, and several legacy texts pass through StringHelper.UnicodeString. DescriptionString and
 * SubsubjectString give display text. Equals compares the facades and the trainer contact fields,
 * so its result depends on the flag at call time.
 */
using System;
using Education.Helpers;
using Education.Localization;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class Operation : AppointmentBase
    {

        /// <summary>
        /// Start as empty strings instead of null and stay so unless a value, which may be null, is
        /// assigned.
        /// </summary>
        public string TrainerPhone { get; set; } = string.Empty;

        public string TrainerMail { get; set; } = string.Empty;


        public string IsAllDay { get; set; }

        [JsonIgnore]
        public bool isAllDay
        {
            get
            {
                // Only the exact text "1" counts as all-day; null, "0" or "true" give false.
                if (string.Equals(IsAllDay, "1"))
                {
                    return true;
                }
                return false;
            }
        }

        [JsonProperty("CourseTitle")]
        public string CourseTitleOld { get; set; }

        [JsonProperty("course")]
        public string CourseTitleECS { get; set; }

        [JsonIgnore]
        public string CourseTitle
        {
            get => Settings.UseECS ? CourseTitleECS : StringHelper.UnicodeString(CourseTitleOld);
        }

        public string Comment { get; set; }

        /// <summary>
        /// Non-nullable, so FacilityEsId, and likewise TrainerEsId, never returns null in legacy
        /// mode; only the other shape's ids can be null.
        /// </summary>
        [JsonProperty("FacilityEsId")]
        public Guid FacilityEsIdOld { get; set; }

        [JsonProperty("facilityId")]
        public Guid? FacilityEsIdECS { get; set; }

        [JsonIgnore]
        public Guid? FacilityEsId
        {
            get => Settings.UseECS ? FacilityEsIdECS : FacilityEsIdOld;
        }

        [JsonProperty("FacilityDisplayname")]
        public string FacilityDisplaynameOld { get; set; }

        [JsonProperty("facility")]
        public string FacilityDisplaynameECS { get; set; }

        [JsonIgnore]
        public string FacilityDisplayname
        {
            get => Settings.UseECS ? FacilityDisplaynameECS : StringHelper.UnicodeString(FacilityDisplaynameOld);
        }


        [JsonProperty("TrainerEsId")]
        public Guid TrainerEsIdOld { get; set; }

        [JsonProperty("trainerId")]
        public Guid? TrainerEsIdECS { get; set; }

        [JsonIgnore]
        public Guid? TrainerEsId
        {
            get => Settings.UseECS ? TrainerEsIdECS : TrainerEsIdOld;
        }


        public string TrainerPrefixTitle { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft.Json maps it by property name;
        /// TrainerPrename and TrainerDisplayname use it directly in legacy mode.
        /// </summary>
        public string TrainerFirstname { get; set; }

        [JsonProperty("trainerPrename")]
        public string TrainerPrenameECS { get; set; }

        public string TrainerPrename
        {
            get => Settings.UseECS ? TrainerPrenameECS : TrainerFirstname;
        }

        public string TrainerSurname { get; set; }

        public string TrainerSuffixTitle { get; set; }

        [JsonProperty("trainer")]
        public string Trainer { get; set; }

        [JsonIgnore]
        public string TrainerDisplayname
        {
            // The legacy name joins prefix, first name, surname and suffix with single spaces and
            // trims only the ends, e.g. "Dr.", "X", "Y" and no suffix give "Dr. X Y".
            get => Settings.UseECS ? Trainer : StringHelper.UnicodeString($"{TrainerPrefixTitle} {TrainerFirstname} {TrainerSurname} {TrainerSuffixTitle}".Trim());
        }

        #region Code , für die neuen Eigenschaften im Objekt Operation : Description, Subject
        public string DescriptionString
        {
            // Only passes Description through UnicodeString; unlike Event there is no fallback
            // text and no content part.
            get => StringHelper.UnicodeString(Description);
        }
        /// <summary>
        /// Uses the CourseTitle facade in both modes and falls back to an empty string when it is
        /// null or empty.
        /// </summary>
        public string SubsubjectString
        {
            get
            {
                string finalSubsubject = string.Empty;

                if (!string.IsNullOrEmpty(CourseTitle))
                {
                    finalSubsubject = CourseTitle;
                }

                return StringHelper.UnicodeString(finalSubsubject); ;
            }
        }
        #endregion

        /// <summary>
        /// From and To are compared after ToUniversalTime, so Local and Utc values for the same
        /// instant match. In legacy mode the display name is rebuilt from parts that are also
        /// compared one by one, and Key is compared with object.Equals.
        /// </summary>
        public bool Equals(Operation other)
        {
            if (other == null)
            {
                return false;
            }

            // Trainer prename and display name, ids and facility name follow Settings.UseECS.
            if (DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime())
                && DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime())
                && string.Equals(Description, other.Description)
                && object.Equals(Key, other.Key)
                && object.Equals(TrainerEsId, other.TrainerEsId)
                && object.Equals(FacilityEsId, other.FacilityEsId)
                && string.Equals(TrainerPrefixTitle, other.TrainerPrefixTitle)
                && string.Equals(TrainerPrename, other.TrainerPrename)
                && string.Equals(TrainerDisplayname, other.TrainerDisplayname)
                && string.Equals(TrainerSurname, other.TrainerSurname)
                && string.Equals(TrainerSuffixTitle, other.TrainerSuffixTitle)
                && string.Equals(TrainerMail, other.TrainerMail)
                && string.Equals(TrainerPhone, other.TrainerPhone)
                && string.Equals(FacilityDisplayname, other.FacilityDisplayname)
                && object.Equals(IsAllDay, other.IsAllDay)
                && string.Equals(Comment, other.Comment)
                && string.Equals(CourseTitle, other.CourseTitle))
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so the typed Equals gets a non-null Operation and
            // subclass instances never compare equal.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as Operation);
        }

        /// <summary>
        /// The key's hash from AppointmentBase, so equal operations hash alike.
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
