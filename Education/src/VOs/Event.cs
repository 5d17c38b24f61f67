/*
 * Holds one event appointment on top of AppointmentBase and reads either of two JSON shapes: each
 * field has a legacy property and a property for the other shape, and a JsonIgnore facade returns
 * one of them according to Settings.UseECS at the moment it is read. Several legacy text values
 * pass through StringHelper.UnicodeString on the way out. DescriptionString and SubsubjectString
 * assemble display text from Description, the two content parts and the course title. Equals
 * compares many of the facades, so its result also depends on the flag when it runs.
 */
using System;
using Education.Helpers;
using Education.Localization;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class Event : AppointmentBase
    {
        private string _contentOne;
        private string _contentTwo;


        /// <summary>
        /// The legacy id is a non-nullable Guid, so LecturerEsId never returns null while
        /// Settings.UseECS is false; only the lecturerId form can be absent as null.
        /// </summary>
        [JsonProperty("LecturerEsId")]
        public Guid LecturerEsIdOld { get; set; }

        [JsonProperty("lecturerId")]
        public Guid? LecturerId { get; set; }

        [JsonIgnore]
        public Guid? LecturerEsId
        {
            get => Settings.UseECS ? LecturerId : LecturerEsIdOld;
        }

        public string LecturerPrefixTitle { get; set; }

        [JsonProperty("LecturerFirstname")]
        public string LecturerFirstnameOld { get; set; }

        [JsonProperty("lecturerPrename")]
        public string LecturerPrenameECS { get; set; }

        [JsonIgnore]
        public string LecturerPrename
        {
            get => Settings.UseECS ? LecturerPrenameECS : LecturerFirstnameOld;
        }

        public string LecturerSurname { get; set; }

        public string LecturerSuffixTitle { get; set; }

        [JsonProperty("lecturer")]
        public string Lecturer { get; set; }

        [JsonIgnore]
        public string LecturerDisplayname
        {
            // In legacy mode the name joins four parts with single spaces and trims only the ends,
            // e.g. prefix "Dr.", first name "X", surname "Y" and no suffix give "Dr. X Y"; a
            // missing middle part leaves a double space. It reads LecturerFirstnameOld directly,
            // not the LecturerPrename facade.
            get => Settings.UseECS ? Lecturer : StringHelper.UnicodeString($"{LecturerPrefixTitle} {LecturerFirstnameOld} {LecturerSurname} {LecturerSuffixTitle}".Trim());
        }

        [JsonProperty("NoteAvailablen")]
        public string NoteAvailablen { get; set; }

        [JsonProperty("tipAvailable")]
        public bool TipAvailable { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonIgnore]
        public bool NoteAvailable
        {
            // The legacy flag is a string and counts as true only when it is exactly "1"; null,
            // "0" or "true" all give false.
            get => Settings.UseECS ? TipAvailable : string.Equals(NoteAvailablen, "1");
        }


        [JsonProperty("NoteParticipant")]
        public string NoteParticipantOld { get; set; }

        [JsonProperty("tipParticipant")]
        public string TipParticipant { get; set; }

        [JsonIgnore]
        public string NoteParticipant
        {
            get => Settings.UseECS ? TipParticipant : StringHelper.UnicodeString(NoteParticipantOld);
        }


        public string IsAllDay { get; set; }

        [JsonProperty("CourseTitle")]
        public string CourseTitleOld { get; set; }

        [JsonProperty("course")]
        public string CourseTitleECS { get; set; }

        [JsonIgnore]
        public string CourseTitle
        {
            get => Settings.UseECS ? CourseTitleECS : StringHelper.UnicodeString(CourseTitleOld);
        }

        [JsonProperty("RoomEsId")]
        public Guid RoomEsIdOld { get; set; } 

        [JsonProperty("roomId")]
        public Guid? RoomId { get; set; }

        [JsonIgnore]
        public Guid? RoomEsId
        {
            get => Settings.UseECS ? RoomId : RoomEsIdOld;
        }


        [JsonProperty("RoomDescription")]
        public string RoomDescriptionOld { get; set; }

        [JsonProperty("room")]
        public string RoomDescriptionECS { get; set; }

        [JsonIgnore]
        public string RoomDescription
        {
            get => Settings.UseECS ? RoomDescriptionECS : StringHelper.UnicodeString(RoomDescriptionOld);
        }

        [JsonProperty("veranstaltungsstatus_ID")]
        public int? Veranstaltungsstatus_ID { get; set; }

        #region Code , für die neuen Eigenschaften im Objekt Veranstaltung : ContentOne, ContentTwo


        /// <summary>
        /// The backing field keeps the value as set; every read passes it through
        /// StringHelper.UnicodeString, so DescriptionString and Content see the converted form.
        /// </summary>
        public string ContentOne
        {
            get { return StringHelper.UnicodeString(_contentOne); }
            set { _contentOne = value; }
        }

        public string ContentTwo
        {
            get { return StringHelper.UnicodeString(_contentTwo); }
            set { _contentTwo = value; }
        }

        [JsonIgnore]
        public string Content
        {
            // Joins the two parts with one space and trims, so when only one part has text no
            // stray space remains; the joined text then goes through UnicodeString once more.
            get { return StringHelper.UnicodeString($"{ContentOne} {ContentTwo}".Trim()); }
        }


        #endregion

        #region Code , für die neuen Eigenschaften im Objekt Veranstaltung : Description, Subject
        /// <summary>
        /// Picks display text by a fixed priority. With Settings.UseECS, a non-empty Description is
        /// put in parentheses after the first usable content part, ContentTwo before ContentOne:
        /// Description "D", ContentTwo "B", ContentOne "A" gives "B (D)". Without the flag
        /// Description is ignored here and only the content parts count. When nothing applies, the
        /// localized AppointmentTypeEventGroup text remains.
        /// </summary>
        public string DescriptionString
        {
            get
            {
                string finalDescription = AppResources.AppointmentTypeEventGroup;
                if (Settings.UseECS)
                {
                    if (!string.IsNullOrEmpty(Description))
                    {
                        // A part counts as usable only when it is non-empty and not exactly one
                        // space; two spaces still pass this test.
                        if (!string.IsNullOrEmpty(ContentTwo) && ContentTwo != " ")
                        {
                            finalDescription = $"{ContentTwo} ({Description})";
                        }
                        else if (!string.IsNullOrEmpty(ContentOne) && ContentOne != " ")
                        {
                            finalDescription = $"{ContentOne} ({Description})";
                        }
                        else
                        {
                            // Reached only when both content parts are blank, so Description
                            // stands alone.
                            finalDescription = Description;
                        }
                    }
                    else if (!string.IsNullOrEmpty(ContentTwo) && ContentTwo != " ")
                    {
                        finalDescription = ContentTwo;
                    }
                    else if (!string.IsNullOrEmpty(ContentOne) && ContentOne != " ")
                    {
                        finalDescription = ContentOne;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(ContentTwo) && ContentTwo != " ")
                    {
                        finalDescription = ContentTwo;
                    }
                    else if (!string.IsNullOrEmpty(ContentOne) && ContentOne != " ")
                    {
                        finalDescription = ContentOne;
                    }
                }

                return StringHelper.UnicodeString(finalDescription);
            }
        }

        /// <summary>
        /// Chooses the second line of text by mode: the CourseTitle facade when Settings.UseECS is
        /// set, otherwise Description, which DescriptionString never shows in legacy mode. Falls
        /// back to an empty string.
        /// </summary>
        public string SubsubjectString
        {
            get
            {
                string finalSubsubject = string.Empty;
                if (Settings.UseECS)
                {
                    if (!string.IsNullOrEmpty(CourseTitle))
                    {
                        finalSubsubject = CourseTitle;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Description))
                    {
                        finalSubsubject = Description;
                    }
                }

                return StringHelper.UnicodeString(finalSubsubject);
            }
        }

        #endregion

        #region Equals
        /// <summary>
        /// Vergleicht Events
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Event other)
        {
            if (other == null)
            {
                return false;
            }

            // From and To are converted with ToUniversalTime first, so a Local and a Utc value for
            // the same instant match. The lecturer id and prename, note fields, course title and
            // room fields are read through their facades, so two events can compare differently
            // after Settings.UseECS changes. LecturerDisplayname, Lecturer, EventType and
            // Veranstaltungsstatus_ID are not compared.
            if (DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime())
                && DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime())
                && string.Equals(Description, other.Description)
                && object.Equals(Key, other.Key)
                && object.Equals(LecturerEsId, other.LecturerEsId)
                && string.Equals(LecturerPrefixTitle, other.LecturerPrefixTitle)
                && string.Equals(LecturerPrename, other.LecturerPrename)
                && string.Equals(LecturerSurname, other.LecturerSurname)
                && string.Equals(LecturerSuffixTitle, other.LecturerSuffixTitle)
                && object.Equals(NoteAvailable, other.NoteAvailable)
                && string.Equals(NoteParticipant, other.NoteParticipant)
                && object.Equals(IsAllDay, other.IsAllDay)
                && string.Equals(CourseTitle, other.CourseTitle)
                && object.Equals(RoomEsId, other.RoomEsId)
                && string.Equals(RoomDescription, other.RoomDescription)

                && string.Equals(ContentOne, other.ContentOne)
                && string.Equals(ContentTwo, other.ContentTwo)

                )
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

            // The exact runtime type must match, so an Event never equals an instance of a
            // subclass or of another AppointmentBase type, and the typed Equals receives a
            // non-null Event.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as Event);
        }

        /// <summary>
        /// The key's hash from AppointmentBase, so equal events land in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        #endregion

    }
}
