/*
 * Holds a message in a flat shape with plain properties, its own value equality and a hash built
 * from ESKEY.
 */
using System;
using Education.Helpers;
using Education.Localization;
using Newtonsoft.Json;

namespace Education.VOs
{
    public class MessageOld : IEquatable<MessageOld>
    {
        public string ESKEY { get; set; }

        public long IstDateianhang { get; set; }

        public bool IstGelesen { get; set; }

        /// <summary>
        /// Starts as the localized no_sender text; this default holds only until something assigns
        /// Von.
        /// </summary>
        public string Von { get; set; } = AppResources.no_sender;

        public string Betreff { get; set; }

        public string Inhalt { get; set; }

        public DateTime Datum { get; set; }

        public DateTime GeandertAm { get; set; }

        public bool Equals(MessageOld other)
        {
            if (other == null)
            {
                return false;
            }

            // Datum is compared in UTC; IstGelesen and GeandertAm are not compared, so read state
            // and change time do not affect equality.
            if (IstDateianhang == other.IstDateianhang
                && DateTime.Equals(Datum.ToUniversalTime(), other.Datum.ToUniversalTime())
                && string.Equals(Von, other.Von)
                && string.Equals(Betreff, other.Betreff)
                && string.Equals(Inhalt, other.Inhalt)
                && string.Equals(ESKEY, other.ESKEY))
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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as MessageOld);
        }

        public override int GetHashCode()
        {
            // Equal instances share ESKEY and so hash alike; a null ESKEY hashes to 0.
            return ESKEY?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
