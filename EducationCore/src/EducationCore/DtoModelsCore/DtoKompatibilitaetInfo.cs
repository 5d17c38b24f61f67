/*
 * Carries three integer version numbers and one string identifier, with no logic of its own.
 */
namespace EducationCore.DtoModelsCore
{
    public class DtoKompatibilitaetInfo
    {
        public int AktuelleApiVersion { get; set; }
        public int AktuellsteDatenVersion { get; set; }
        public int KompatibleDatenVersion { get; set; }
        public string SpezialKennung { get; set; }
    }
}
