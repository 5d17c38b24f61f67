/*
 * Holds one contact as read from JSON, with some JSON keys mapped to differently named properties.
 * Displayname is computed from the title and name parts and is not serialized as a JSON key of its
 * own.
 */
using System;
using Newtonsoft.Json;

namespace Education.Core.DtoModelsCore
{
    public class DtoContact
    {
        [JsonProperty("id")]
        public string Key { get; set; }

        /// <summary>
        /// The JSON key "department" fills Position, and the key "prename" below fills Name.
        /// </summary>
        [JsonProperty("department")]
        public string Position { get; set; }

        [JsonProperty("prename")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("eMail")]
        public string Mail { get; set; }

        [JsonProperty("zip")]
        public string Postalcode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("titlePostponed")]
        public string SuffixTitle { get; set; }

        [JsonProperty("title")]
        public string PrefixTitle { get; set; }

        /// <summary>
        /// Null parts concatenate as empty strings, and only the outer spaces are trimmed. For
        /// example, "Dr." + " " + "Smith" + " " + "Jo" + " " + null gives "Dr. Smith Jo ", which
        /// becomes "Dr. Smith Jo".
        /// </summary>
        public string Displayname { get { return (PrefixTitle + " " + Surname + " " + Name + " " + SuffixTitle).Trim(); } }
    }
}
