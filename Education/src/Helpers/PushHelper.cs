using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Education.DataController;
using Education.VOs;

namespace Education.Helpers
{
    /// <summary>
    /// Fetches the data a push names ("message" or "appointment") and returns what the change log
    /// reports about it as a notification; null when nothing changed.
    /// </summary>
    public class PushHelper
    {
        public async Task<InstantNotification> Synchronize(PushData pushData)
        {
            var dataManager = DataManagerComp.Instance;
            if (pushData.Type == "message")
            {
                var messages = await dataManager.GetMessages(true);
                return await dataManager.CheckPersistMessageLog(messages, true);
            }
            if (pushData.Type == "appointment")
            {
                var start = DateTime.Today.AddDays(1 - DateTime.Today.Day);
                var from = start.ToString("yyyy-MM-ddTHH:mm:ss");
                var to = start.AddMonths(2).AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss");
                var appointments = await dataManager.GetCalendarAppointments(from, to, true);
                return await dataManager.CheckPersistAppointmentLog(appointments, from, to, true);
            }
            return null;
        }
    }
}
