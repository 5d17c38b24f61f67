/*
 * Maps a user record from JSON that can use either of two key schemes, binding each scheme to its
 * own properties. JsonIgnore properties then choose one value from each pair: Username and
 * KontaktESKEY fall back per pair, while PasswordChangeNeeded and ActiveDirectory decide by
 * whether UsernameECS is empty.
 */
using System;
using Newtonsoft.Json;

namespace EducationCore.DtoModelsCore
{
    public class DtoUser
    {
        //Diese selben Felder müssen hier doppelt abgebildet sein, da sie je nach Int-Version oder Release nicht gleich sind
        [JsonProperty("id")]
        public string ESKEY { get; set; }

        [JsonProperty("userName")]
        public string UsernameOld { get; set; }
        [JsonProperty("name")]
        public string UsernameECS { get; set; }
        /// <summary>
        /// An empty string counts as absent, so {"userName":"a","name":""} yields "a".
        /// </summary>
        [JsonIgnore]
        public string Username { get { return string.IsNullOrEmpty(UsernameECS) ? UsernameOld : UsernameECS; } }

        [JsonProperty("kontaktId")]
        public string KontaktESKEYOld { get; set; }
        [JsonProperty("contactId")]
        public string KontaktESKEYECS { get; set; }
        [JsonIgnore]
        public string KontaktESKEY { get { return string.IsNullOrEmpty(KontaktESKEYECS) ? KontaktESKEYOld : KontaktESKEYECS; } }

        [JsonProperty("kennwortMussGeaendertWerden")]
        public bool PasswordChangeNeededOld { get; set; }

        [JsonProperty("changePassword")]
        public bool PasswordChangeNeededECS { get; set; }
        /// <summary>
        /// A bool can't be null, so the "name" key decides the scheme instead. If "name" is set,
        /// changePassword is used even when that key is absent, which gives false.
        /// </summary>
        [JsonIgnore]
        public bool PasswordChangeNeeded { get { return string.IsNullOrEmpty(UsernameECS) ?  PasswordChangeNeededOld : PasswordChangeNeededECS ; } }

        [JsonProperty("eMail_Verifizierung")]
        public string EMail_Verifizierung { get; set; }

        [JsonProperty("isActiveDirectory")]
        public bool ActiveDirectoryOld { get; set; }

        [JsonProperty("isAdUser")]
        public bool ActiveDirectoryECS { get; set; }

        [JsonIgnore]
        public bool ActiveDirectory { get { return string.IsNullOrEmpty(UsernameECS) ? ActiveDirectoryOld : ActiveDirectoryECS; } }


        /// <summary>
        /// JsonIgnore keeps ContactId out of JSON in both directions, so only code can set it.
        /// </summary>
        [JsonIgnore]
        public string ContactId { get; set; } //Durch eine Kontaktadresse dieses Contacts kann der Nutzer authentifiziert werden..

        [JsonProperty("contactAdressExistent")]
        public bool ContactAdressExistent { get; set; }


        [JsonProperty("contactAdress")]
        public string ContactAdress { get; set; }
    }
}
