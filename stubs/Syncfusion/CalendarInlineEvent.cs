// Stand-in for Syncfusion.SfCalendar.XForms.CalendarInlineEvent: the appointment item a calendar
// shows, with the members the app sets and reads.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public Color Color { get; set; }

        public string Subject { get; set; }

        public bool IsAllDay { get; set; }
    }
}
