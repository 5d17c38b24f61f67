/*
 * Describes a practical training appointment as read from JSON, with grading fields, up to three
 * instructors, the student, the facility and the course. Display properties build full names from
 * the title, Prename and Surname parts, and they pick a description and a subtitle by fallback
 * order. Equality compares the schedule, the inherited description and key, the grading fields and
 * the name and text fields. GetHashCode and ToString come from AppointmentBase.
 */
using System;
using Education.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Education.VOs
{
    public class PracticalTrainingUnit : AppointmentBase
    {
        /// <summary>
        /// Each JsonProperty gives the key that Newtonsoft.Json maps. The nullable numbers, the
        /// flag and the ids stay null when the key is absent or null.
        /// </summary>
        [JsonProperty("hours")]
        public double? Hours { get; set; }

        [JsonProperty("mark")]
        public double? Mark { get; set; }

        [JsonProperty("points")]
        public short? Points { get; set; }

        [JsonProperty("assessment")]
        public string Assessment { get; set; }

        [JsonProperty("communicated")]
        public bool? Communicated { get; set; }

        /// <summary>
        /// This id, not the name parts, decides whether SubsubjectString shows this instructor.
        /// </summary>
        [JsonProperty("instructorId")]
        public Guid? InstructorId { get; set; }

        [JsonProperty("instructorTitle")]
        public string InstructorTitle { get; set; }

        [JsonProperty("instructorPrename")]
        public string InstructorPrename { get; set; }

        [JsonProperty("instructorSurname")]
        public string InstructorSurname { get; set; }

        /// <summary>
        /// Joins only the non-empty parts, adding a space after each of the first two. For example,
        /// title "Dr.", an empty Prename and Surname "X" give "Dr. X". A missing Surname leaves a
        /// trailing space, and all parts empty give an empty string.
        /// </summary>
        public string InstructorName
        {
            get
            {
                string instructor_name = string.Empty;

                if (!string.IsNullOrEmpty(InstructorTitle))
                {
                    instructor_name = InstructorTitle + " ";
                }
                if (!string.IsNullOrEmpty(InstructorPrename))
                {
                    instructor_name += InstructorPrename + " ";
                }
                if (!string.IsNullOrEmpty(InstructorSurname))
                {
                    instructor_name += InstructorSurname;
                }

                return instructor_name;
            }
        }

        [JsonProperty("instructor2Title")]
        public string SecondInstructorTitle { get; set; }

        [JsonProperty("instructor2Prename")]
        public string SecondInstructorPrename { get; set; }

        [JsonProperty("instructor2Surname")]
        public string SecondInstructorSurname { get; set; }

        /// <summary>
        /// Built by the same rule as InstructorName from the three instructor2 parts.
        /// SubsubjectString does not use it.
        /// </summary>
        public string SecondInstructorName
        {
            get
            {
                string instructor_name = string.Empty;

                if (!string.IsNullOrEmpty(SecondInstructorTitle))
                {
                    instructor_name = SecondInstructorTitle + " ";
                }
                if (!string.IsNullOrEmpty(SecondInstructorPrename))
                {
                    instructor_name += SecondInstructorPrename + " ";
                }
                if (!string.IsNullOrEmpty(SecondInstructorSurname))
                {
                    instructor_name += SecondInstructorSurname;
                }

                return instructor_name;
            }
        }

        [JsonProperty("practiceInstructorId")]
        public Guid? PracticeInstructorId { get; set; }

        [JsonProperty("practiceInstructorTitle")]
        public string PracticeInstructorTitle { get; set; }

        [JsonProperty("practiceInstructorPrename")]
        public string PracticeInstructorPrename { get; set; }

        [JsonProperty("practiceInstructorSurname")]
        public string PracticeInstructorSurname { get; set; }

        /// <summary>
        /// Uses the same joining rule for the practice instructor. SubsubjectString shows it only
        /// when no InstructorId is set.
        /// </summary>
        public string PracticeInstructorName
        {
            get
            {
                string instructor_name = string.Empty;

                if (!string.IsNullOrEmpty(PracticeInstructorTitle))
                {
                    instructor_name = PracticeInstructorTitle + " ";
                }
                if (!string.IsNullOrEmpty(PracticeInstructorPrename))
                {
                    instructor_name += PracticeInstructorPrename + " ";
                }
                if (!string.IsNullOrEmpty(PracticeInstructorSurname))
                {
                    instructor_name += PracticeInstructorSurname;
                }

                return instructor_name;
            }
        }

        [JsonProperty("facility")]
        public string FacilityDescription { get; set; }

        [JsonProperty("studentTitle")]
        public string StudentTitle { get; set; }

        [JsonProperty("studentPrename")]
        public string StudentPrename { get; set; }

        [JsonProperty("studentSurname")]
        public string StudentSurname { get; set; }

                /// <summary>
                /// Applies the same joining rule to the student's title, Prename and Surname.
                /// </summary>
                public string StudentName
        {
            get
            {
                string student_name = string.Empty;

                if (!string.IsNullOrEmpty(StudentTitle))
                {
                    student_name = StudentTitle + " ";
                }
                if (!string.IsNullOrEmpty(StudentPrename))
                {
                    student_name += StudentPrename + " ";
                }
                if (!string.IsNullOrEmpty(StudentSurname))
                {
                    student_name += StudentSurname;
                }

                return student_name;
            }
        }

        [JsonProperty("studentId")]
        public Guid? StudentId { get; set; }

        [JsonProperty("course")]
        public string CourseDescription { get; set; }

        /// <summary>
        /// Content is second in DescriptionString's fallback order and is the last field that
        /// Equals checks.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        /// <summary>
        /// Raw type text from the payload. TypeDescription turns it into a localized label.
        /// </summary>
        [JsonProperty("type")]
        public string TypeDescr { get; set; }

        /// <summary>
        /// Does an ordinal, case-sensitive match of two exact values to resources. Any other value,
        /// null included, yields an empty string.
        /// </summary>
        public string TypeDescription => string.Equals(TypeDescr, "Praxisanleitung") ? AppResources.practicalTrainingUnit :
                                           string.Equals(TypeDescr, "Praxisbegleitung") ? AppResources.practicalTrainingMentor : string.Empty;

        /// <summary>
        /// Picks the first non-empty value of Description, Content and CourseDescription, and falls
        /// back to TypeDescription. For example, with Description empty and Content "X", the result
        /// is "X".
        /// </summary>
        public string DescriptionString
        {
            get
            {
                string descr_string = TypeDescription;

                // Description is inherited from AppointmentBase.
                if (!string.IsNullOrEmpty(Description))
                    descr_string = Description;
                else if (!string.IsNullOrEmpty(Content))
                    descr_string = Content;
                else if (!string.IsNullOrEmpty(CourseDescription))
                    descr_string = CourseDescription;
                
                return descr_string;
            }
        }

        /// <summary>
        /// Chosen by which id is set, not by which names are filled. An InstructorId with empty
        /// name parts still yields an empty string, and when neither id is set the result is also
        /// empty.
        /// </summary>
        public string SubsubjectString
        {
            get
            {
                string subsubject_string = string.Empty;
                if (InstructorId.HasValue)
                    subsubject_string = InstructorName;
                else if (PracticeInstructorId.HasValue)
                    subsubject_string = PracticeInstructorName;

                return subsubject_string;
            }
        }

        /// <summary>
        /// Field-by-field equality that stops at the first difference. From and To are converted to
        /// UTC before comparing, so a Local and a Utc value for the same instant match. Nullable
        /// numbers and Communicated go through object.Equals, so null equals only null. Strings
        /// compare ordinally, so null and empty differ. The ids, Field and TypeDescr are not part
        /// of the comparison.
        /// </summary>
        public bool Equals(PracticalTrainingUnit other)
        {
            if (other == null)
                return false;
            if (!DateTime.Equals(From.ToUniversalTime(), other.From.ToUniversalTime()))
                return false;
            if (!DateTime.Equals(To.ToUniversalTime(), other.To.ToUniversalTime()))
                return false;
            if (!string.Equals(Description, other.Description))
                return false;
            if (!Equals(Key, other.Key))
                return false;
            if (!Equals(Hours, other.Hours))
                return false;
            if (!Equals(Mark, other.Mark))
                return false;
            if (!Equals(Points, other.Points))
                return false;
            if (!string.Equals(Assessment, other.Assessment))
                return false;
            if (!Equals(Communicated, other.Communicated))
                return false;
            if (!string.Equals(InstructorTitle, other.InstructorTitle))
                return false;
            if (!string.Equals(InstructorPrename, other.InstructorPrename))
                return false;
            if (!string.Equals(InstructorSurname, other.InstructorSurname))
                return false;
            if (!string.Equals(SecondInstructorTitle, other.SecondInstructorTitle))
                return false;
            if (!string.Equals(SecondInstructorPrename, other.SecondInstructorPrename))
                return false;
            if (!string.Equals(SecondInstructorSurname, other.SecondInstructorSurname))
                return false;
            if (!string.Equals(PracticeInstructorTitle, other.PracticeInstructorTitle))
                return false;
            if (!string.Equals(PracticeInstructorPrename, other.PracticeInstructorPrename))
                return false;
            if (!string.Equals(PracticeInstructorSurname, other.PracticeInstructorSurname))
                return false;
            if (!string.Equals(FacilityDescription, other.FacilityDescription))
                return false;
            if (!string.Equals(CourseDescription, other.CourseDescription))
                return false;
            if (!string.Equals(StudentTitle, other.StudentTitle))
                return false;
            if (!string.Equals(StudentPrename, other.StudentPrename))
                return false;
            if (!string.Equals(StudentSurname, other.StudentSurname))
                return false;
            // Reaching this line means every earlier field matched.
            return string.Equals(Content, other.Content);
        }

        /// <summary>
        /// Requires exactly the same runtime type, so an instance of a derived type never equals a
        /// plain PracticalTrainingUnit. It then defers to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals(obj as PracticalTrainingUnit);
        }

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
