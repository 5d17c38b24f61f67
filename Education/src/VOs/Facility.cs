/*
 * Holds a facility's identifiers and business contact data in two JSON shapes: every value has a
 * legacy-named property and a property for the other shape, and a read-only JsonIgnore facade
 * returns one of them according to Settings.UseECS when read. Only the legacy street, city,
 * country and Internet values pass through StringHelper.UnicodeString; identifiers, zip, phone and
 * e-mail come back as stored, as do all values of the other shape.
 */
using Education.Helpers;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class Facility
    {
        /// <summary>
        /// The facades have no setter, so an instance is filled only through these raw properties,
        /// normally by Newtonsoft.Json deserialization; the facades themselves are skipped when
        /// serializing.
        /// </summary>
        [JsonProperty("ESID")]
        public string ESIDOld { get; set; }

        [JsonProperty("id")]
        public string ESIDECS { get; set; }

        [JsonIgnore]
        public string ESID
        {
            get => Settings.UseECS ? ESIDECS : ESIDOld;
        }

        [JsonProperty("AdresseESID")]
        public string AdresseESIDOld { get; set; }

        /// <summary>
        /// Unlike the other pairs, this JSON name does not mirror the legacy one; AdresseESID
        /// returns this value when Settings.UseECS is set.
        /// </summary>
        [JsonProperty("linkedSubstitutionId")]
        public string AdresseESIDECS { get; set; }

        [JsonIgnore]
        public string AdresseESID
        {
            get => Settings.UseECS ? AdresseESIDECS : AdresseESIDOld;
        }

        [JsonProperty("StrasseDienstlich")]
        public string StrasseDienstlichOld { get; set; }

        [JsonProperty("street")]
        public string StrasseDienstlichECS { get; set; }

        [JsonIgnore]
        public string StrasseDienstlich
        {
            // The flag is read on every access, so the same instance can return different text
            // before and after Settings.UseECS changes.
            get => Settings.UseECS ? StrasseDienstlichECS : StringHelper.UnicodeString(StrasseDienstlichOld);
        }

        [JsonProperty("PLZDienstlich")]
        public string PLZDienstlichOld { get; set; }

        [JsonProperty("zip")]
        public string PLZDienstlichECS { get; set; }

        [JsonIgnore]
        public string PLZDienstlich
        {
            get => Settings.UseECS ? PLZDienstlichECS : PLZDienstlichOld;
        }

        [JsonProperty("OrtDienstlich")]
        public string OrtDienstlichOld { get; set; }

        [JsonProperty("city")]
        public string OrtDienstlichECS { get; set; }

        [JsonIgnore]
        public string OrtDienstlich
        {
            get => Settings.UseECS ? OrtDienstlichECS : StringHelper.UnicodeString(OrtDienstlichOld);
        }

        [JsonProperty("TelefonDienstlich")]
        public string TelefonDienstlichOld { get; set; }

        [JsonProperty("phone")]
        public string TelefonDienstlichECS { get; set; }

        [JsonIgnore]
        public string TelefonDienstlich
        {
            get => Settings.UseECS ? TelefonDienstlichECS : TelefonDienstlichOld;
        }

        [JsonProperty("LandDienstlich")]
        public string LandDienstlichOld { get; set; }

        [JsonProperty("country")]
        public string LandDienstlichECS { get; set; }

        [JsonIgnore]
        public string LandDienstlich
        {
            get => Settings.UseECS ? LandDienstlichECS : StringHelper.UnicodeString(LandDienstlichOld);
        }

        [JsonProperty("EMailDienstlich")]
        public string EMailDienstlichOld { get; set; }

        [JsonProperty("eMail")]
        public string EMailDienstlichECS { get; set; }

        [JsonIgnore]
        public string EMailDienstlich
        {
            get => Settings.UseECS ? EMailDienstlichECS : EMailDienstlichOld;
        }

        [JsonProperty("Internet")]
        public string InternetOld { get; set; }

        [JsonProperty("homepage")]
        public string InternetECS { get; set; }

        [JsonIgnore]
        public string Internet
        {
            get => Settings.UseECS ? InternetECS : StringHelper.UnicodeString(InternetOld);
        }
    }
}
