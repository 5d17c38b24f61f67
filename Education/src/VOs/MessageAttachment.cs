/*
 * Describes a file attached to a message: key and file name are read from one of two JSON shapes
 * according to Settings.UseECS, plus size and checksum.
 */
using Education.Helpers;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class MessageAttachment
    {
        [JsonProperty("Key")]
        public string KeyOld { get; set; }

        [JsonProperty("Name")]
        public string NameOld { get; set; }


        [JsonProperty("fileSystemId")]
        public string KeyECS { get; set; }

        [JsonProperty("fileName")]
        public string NameECS { get; set; }


        [JsonIgnore]
        public string Key
        {
            get => Settings.UseECS ? KeyECS : KeyOld;
            set { }
        }

        [JsonIgnore]
        public string Name
        { 
            get => Settings.UseECS ? NameECS : NameOld;
            set { }
        }


        public long Size { get; set; }
        public string Checksum { get; set; }

        [JsonIgnore]
        public string DisplayName
        {
            // Reads Name anew on each access, so the shortened text follows Settings.UseECS just
            // like Key.
            get => StringHelper.ShortenString(Name, 27, "...");
        }
    }
}
