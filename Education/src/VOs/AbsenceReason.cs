/*
 * Appointment subtype that adds a reason id and reason text read from JSON.
 */
using Newtonsoft.Json;
using Syncfusion.SfCalendar.XForms;

namespace Education.VOs
{
    public class AbsenceReason : AppointmentBase
    {
        [JsonProperty("reasonId")]
        public int ReasonId { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
