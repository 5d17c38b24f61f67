/*
 * Plain property bag for contact data, whose property names are German words; it has no logic and
 * no JSON attributes.
 */
namespace Education.VOs {
    public class ContactOld {
        public string Position { get; set; }
        public string Nachname {get;set;}
        public string Vorname {get;set;}
        public string Telefon {get;set;}
        public string EMail {get;set;}
        public string PLZ {get;set;}
        public string Ort {get;set;}
        public string Strasse { get; set; }
    }
}
