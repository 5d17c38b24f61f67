/*
 * Pairs a creation time with an appointment typed as AppointmentBase, so either an Event or an
 * Operation fits.
 */
using System;

namespace Education.VOs
{
    public class PersistAppointmentLogEntry
    {
        public DateTime Created { get; set; }

        public AppointmentBase Appointment { get; set; }
    }
}
