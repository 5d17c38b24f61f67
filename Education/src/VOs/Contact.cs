/*
 * Maps a contact record from JSON in either of two field layouts and derives a display name. Name,
 * Mail and Postalcode read the ECS or Old backing property depending on Settings.UseECS, and their
 * setters ignore values, so writes have to go to the backing properties. City and Street pass
 * through StringHelper.UnicodeString on every read.
 */
using Education.Helpers;
using Education.Localization;
using Newtonsoft.Json;
using System;

namespace Education.VOs
{
    public class Contact
    {
        [JsonProperty("id")]
        public string Key { get; set; }
        [JsonProperty("department")]
        public string Position { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("Name")]
        public string NameOld { get; set; }
        [JsonProperty("prename")]
        public string NameECS { get; set; }
        [JsonIgnore]
        public string Name
        {
            get
            {
                if (Settings.UseECS)
                    return NameECS;
                return NameOld;
            }
            // Empty setter: assigning Name has no effect; NameECS or NameOld holds the value.
            set { }
        }
        [JsonProperty("Surname")]
        public string Surname { get; set; }
        [JsonProperty("titlePostponed")]
        public string TitlePostponed { get; set; }
        /// <summary>
        /// Without JsonProperty, Newtonsoft.Json binds this by property name, case-insensitively.
        /// </summary>
        public string Phone { get; set; }
        [JsonProperty("Mail")]
        public string MailOld { get; set; }
        [JsonProperty("eMail")]
        public string MailECS { get; set; }
        [JsonIgnore]
        public string Mail
        {
            get
            {
                if (Settings.UseECS)
                    return MailECS;
                return MailOld;
            }
            set { }
        }
        [JsonProperty("Postalcode")]
        public string PostalcodeOld { get; set; }
        [JsonProperty("zip")]
        public string PostalcodeECS { get; set; }
        [JsonIgnore]
        public string Postalcode
        {
            get
            {
                if (Settings.UseECS)
                    return PostalcodeECS;
                return PostalcodeOld;
            }
            set { }
        }

        private string _city;
        /// <summary>
        /// The raw value is stored, and the conversion runs on each get.
        /// </summary>
        public string City { get { return StringHelper.UnicodeString(_city); } set { _city = value; } }

        private string _street;
        public string Street { get { return StringHelper.UnicodeString(_street); } set { _street = value; } }

        public string Country { get; set; }
        [JsonProperty("acronym")]
        public string Acronym { get; set; }
        public string SuffixTitle { get; set; }
        public string PrefixTitle { get; set; }
        /// <summary>
        /// With Settings.UseECS set: the no-name text when name, surname and acronym are all empty,
        /// the trimmed acronym when only it is set, otherwise 'Title Name Surname TitlePostponed'
        /// trimmed. Without it, the surname precedes the name between prefix and suffix titles, and
        /// the trimmed text is converted.
        /// </summary>
        public string Displayname { get {
                if (Settings.UseECS)
                {
                    if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Surname) && string.IsNullOrEmpty(Acronym))
                        return AppResources.settings_no_name;
                    if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Surname) && !string.IsNullOrEmpty(Acronym))
                        return Acronym.Trim();
                    return (Title + " " + Name + " " + Surname + " " + TitlePostponed).Trim();
                }
                else
                    return StringHelper.UnicodeString((PrefixTitle + " " + Surname + " " + Name + " " + SuffixTitle).Trim());
            } }
    }
}
