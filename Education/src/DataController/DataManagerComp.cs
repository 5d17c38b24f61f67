/*
 * Wraps the web-service manager with per-user Akavache caching and turns fetched messages and
 * calendar appointments into stored change-log entries. Cache keys are built from the signed-in
 * user's Eskey. The list and contact getters return GetAndFetchLatest observables, which can emit
 * a cached value first and a freshly fetched one after it. CheckPersistAppointmentLog and
 * CheckPersistMessageLog compare remote data with snapshot entries kept in BlobCache.UserAccount.
 * They write UserLogEntry records for created, updated and deleted items and, on a push request,
 * return an InstantNotification. The image, attachment and account helpers build server URLs,
 * attach a bearer token and delegate to WsManagerComp or HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using EducationCore.DataControllerCore;
using Education.Configuration;
using Education.Localization;
using Education.VOs;
using Xamarin.Forms;
using Education.Helpers;

using Microsoft.AppCenter.Crashes;

namespace Education.DataController
{
    /// <summary>
    /// Singleton data manager reached through Instance. Its members hide the DataManagerCore
    /// versions with new rather than overriding them, so code that holds the object as a
    /// DataManagerCore reference calls the base members, not these.
    /// </summary>
    public class DataManagerComp: DataManagerCore
    {
        /// <summary>
        /// Re-entry guard for CheckPersistMessageLog. It is set at the start of a run and cleared
        /// in its finally block, so a call that arrives during a run returns null straight away.
        /// </summary>
        private bool _isCheckPersistMessageLogRunning;
        /// <summary>
        /// Re-entry guard for CheckPersistAppointmentLog, handled the same way: set on entry and
        /// cleared in finally, so an overlapping call returns null and does no work.
        /// </summary>
        private bool _isCheckPersistAppointmentLogRunning;

        /// <summary>
        /// Always replaces the shared _instance with a new object, so calling it again discards the
        /// earlier manager and its lazily created web-service manager.
        /// </summary>
        public static void Initialize()
        {
            _instance = new DataManagerComp();
        }

        /// <summary>
        /// Creates the singleton on first access. The as cast yields null if _instance holds an
        /// object that is not a DataManagerComp.
        /// </summary>
        public static new DataManagerComp Instance {
            get {
                if (_instance == null)
                    Initialize();
                return _instance as DataManagerComp;
            }
        }

        /// <summary>
        /// WsSettingsComp must be initialized before URL helpers such as GetUrlBildKontaktBildAsync
        /// read WsSettingsComp.Instance. Building the manager here guarantees that for any code
        /// that goes through Instance.
        /// </summary>
        public DataManagerComp()
        {
            WsSettingsComp.Initialize();
        }

        /// <summary>
        /// Creates the WsManagerComp on first use. On every access it also copies the manager's
        /// ApiVersion into Settings.CurrentApiVersion, so the setting follows whichever manager the
        /// service calls actually use.
        /// </summary>
        public new WsManagerComp EsWsManager { 
            get {
                InitializeEsWSManager(); 
                Helpers.Settings.CurrentApiVersion = _esWSManager.ApiVersion;
                return _esWSManager as WsManagerComp;
            }
        }
        /// <summary>
        /// Creates a WsManagerComp only when none exists yet, so the EsWsManager property keeps
        /// reusing a single manager.
        /// </summary>
        protected override void InitializeEsWSManager() { 
            if (null == _esWSManager) _esWSManager = new WsManagerComp();
        }

        /// <summary>
        /// Cache key for the message list. It is scoped by the signed-in user's Eskey so that two
        /// accounts on one device do not share data. For example, Eskey "K" gives
        /// "cache_K_messages". With no user, or an empty Eskey, every caller shares
        /// "cache_default_messages".
        /// </summary>
        public static string GetCacheKeyMessages()
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_messages";
            return "cache_default_messages";
        }

        /// <summary>
        /// Calendar keys embed the requested range verbatim, so each from/to pair is cached
        /// separately. ClearCacheCalendar depends on this layout: it passes ".*" for both parts to
        /// build a regex that matches every range of the current user.
        /// </summary>
        private static string GetCacheKeyCalendarAppointments(string from, string to)
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_calendar_appointment_" + from + "_" + to;
            return "cache_default_calendar_appointment_" + from + "_" + to;
        }

        /// <summary>
        /// Absence keys follow the same per-user, per-range layout as the calendar keys. A range is
        /// only found in the cache again if the from and to strings are identical.
        /// </summary>
        private static string GetCacheKeyAbsences(string from, string to)
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_absences_" + from + "_" + to;
            return "cache_default_absences_" + from + "_" + to;
        }

        /// <summary>
        /// Returns true when no user is signed in, as well as when the user is flagged
        /// ActiveDirectory. Callers therefore treat the signed-out state like an Active Directory
        /// account.
        /// </summary>
        public static bool GetADAuthUser()
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            return null == authUser || authUser.ActiveDirectory;
        }

        /// <summary>
        /// Per-user key for the user's own contact record; it falls back to a shared default key
        /// when there is no Eskey.
        /// </summary>
        private static string GetCacheKeyContact()
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contact";
            return "cache_default_contact";
        }

        /// <summary>
        /// The trainer id is appended unchanged, so each trainer is cached under its own per-user
        /// key.
        /// </summary>
        private static string GetCacheKeyTrainer(string trainerId)
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_trainer_" + trainerId;
            return "cache_default_trainer_" + trainerId;
        }

        /// <summary>
        /// The facility id is appended unchanged, giving one cache entry per facility and user.
        /// </summary>
        private static string GetCacheKeyFacility(string faciltyId)
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_facility_" + faciltyId;
            return "cache_default_facility_" + faciltyId;
        }

        /// <summary>
        /// The contact-image key is shared by GetContactImage, WriteProfileImageToCache and
        /// DeleteProfileImageAsync. An upload or a delete therefore changes what GetContactImage
        /// returns next.
        /// </summary>
        private static string GetCacheKeyContactImage()
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contact_image";
            return "cache_default_contact_image";
        }

        /// <summary>
        /// Profile-image key, used only by GetProfileImage and ClearCache.
        /// </summary>
        private static string GetCacheKeyProfileImage()
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_profile_image";
            return "cache_default_profile_image";
        }

        /// <summary>
        /// Key for another contact's picture, used by GetBildAsync. For example, id "X" under Eskey
        /// "K" gives "cache_K_contact_X_image".
        /// </summary>
        private static string GetCacheKeyOtherImage(string id)
        {
            var authUser = Instance.EsAuthManager.GetAuthUserSync();
            if (null != authUser && !String.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contact_" + id + "_image";
            return "cache_default_contact_" + id + "_image";
        }

        /// <summary>
        /// Builds a localized month label from the earliest From and the latest To in the data. Min
        /// and Max throw on an empty sequence, so callers only use it after at least one
        /// appointment has been counted.
        /// </summary>
        private static string GetRangeString(IEnumerable<AppointmentBase> data)
        {
            string rangeString;
            DateTime start = data.Select(d => d.From).Min();
            DateTime end = data.Select(d => d.To).Max();
            // A span that stays inside one calendar month gives a single "Month year" label.
            // Anything else gives "StartMonth year - EndMonth year". For example, a start in March
            // and an end in May of the same year gives "March <year> - May <year>".
            if (start.Month == end.Month && start.Year == end.Year)
            {
                rangeString = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(start.Month) + " " + start.ToString("yyyy");
            }
            else
            {
                rangeString = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(start.Month) + " " + start.ToString("yyyy") + " - "
                            + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(end.Month) + " " + end.ToString("yyyy");
            }
            return rangeString;
        }

        /// <summary>
        /// Reconciles appointments fetched for the range from..to with PersistAppointmentLogEntry
        /// snapshots, each keyed by the appointment key. A known key with changed data gets its
        /// snapshot replaced and may produce an Updated log. Unknown keys are counted per type,
        /// snapshotted, and summarized in one Created log per type. Snapshots inside the range that
        /// are missing remotely produce Deleted logs and are removed. The method returns an
        /// "appointment" notification only for push requests that found changes; otherwise it
        /// returns null.
        /// </summary>
        public async Task<InstantNotification> CheckPersistAppointmentLog(IEnumerable<AppointmentBase> remoteData, string from, string to, bool isPushRequest = false)
        {
            // Any call that arrives while a run is still awaiting cache operations returns null
            // without reading or writing anything.
            if (_isCheckPersistAppointmentLogRunning)
                return null;

            try
            {
                // The flag is set inside the try, so the finally block clears it even when date
                // parsing or a cache call fails.
                _isCheckPersistAppointmentLogRunning = true;
                int persistAppointmentLogEventCount = 0;
                int persistAppointmentLogOperationCount = 0;
                int persistAppointmentLogPracticalTrainingUnitCount = 0;
                int persistAppointmentLogAbsencesCount = 0;
                int persistAppointmentLogVacationCount = 0;
                // One map per appointment type, holding each new appointment and its formatted
                // import line. Adding an appointment that equals an existing key throws, and the
                // outer catch then turns the whole run into a null result.
                Dictionary<AppointmentBase, string> newEvents = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newOperations = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newPracticalTrainingUnits = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newAbsences = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newVacations = new Dictionary<AppointmentBase, string>();
                var isUserLogEntryEdited = false;
                DateTime rangeFrom = new DateTime();
                DateTime rangeTo = new DateTime();
                // Both range strings must parse with DateTime.TryParse under the current culture.
                // If either fails, the thrown exception is caught below, null is returned, and
                // nothing is written to the cache.
                if (!DateTime.TryParse(from, out rangeFrom)) throw new Exception("Invalid DateTime format");
                if (!DateTime.TryParse(to, out rangeTo)) throw new Exception("Invalid DateTime format");

                // With null remote data the import and the deletion pass are both skipped, so no
                // snapshots change.
                if (null != remoteData)
                {
                    // checks if user log entry already exists
                    var existingPersistedEntries = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>().GetAwaiter();
                    // When no snapshot exists yet, the else branch imports every remote
                    // appointment as new. It skips the per-key comparison and the deleted-today
                    // check.
                    if (existingPersistedEntries.Any())
                    {
                        foreach (var remoteEvent in remoteData)
                        {
                            // local log already saved
                            if (existingPersistedEntries.Any(e => e.Appointment.Key == remoteEvent.Key))
                            {
                                // but maybe updated?
                                var one = existingPersistedEntries.Where(x => x.Appointment.Key == remoteEvent.Key)
                                                                  .OrderByDescending(x => x.Created).FirstOrDefault();

                                var localEvent = one.Appointment;
                                // Uses the appointment type's own Equals. When it reports
                                // equality, nothing is written and the loop moves on.
                                if (!localEvent.Equals(remoteEvent))
                                {
                                    bool isRemoteNewer = false;
                                    var remoteFetched = remoteEvent.Fetched;

                                    // A remote copy fetched earlier than the stored one is treated
                                    // as stale. Break leaves the whole foreach, so the remaining
                                    // remote appointments of this call are not examined for
                                    // updates or imports.
                                    if (localEvent.Fetched > remoteFetched) // remote object is stale, abort
                                        break;

                                    // An Updated log is only written when the remote copy was
                                    // fetched after the snapshot was last stored. The snapshot
                                    // itself is replaced either way.
                                    if (remoteFetched > one.Created)
                                        isRemoteNewer = true;

                                    // update local log
                                    one.Created = DateTime.Now;
                                    one.Appointment = remoteEvent;
                                    // The snapshot is stored under the matched key, the same key
                                    // the remote appointment has. The cache is reloaded after the
                                    // flush so that later lookups in this loop see the replaced
                                    // entry.
                                    await BlobCache.UserAccount.InsertObject<PersistAppointmentLogEntry>(localEvent.Key.ToString(), one).GetAwaiter();
                                    await BlobCache.UserAccount.Flush().GetAwaiter();

                                    // refresh entries data
                                    existingPersistedEntries = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>().GetAwaiter();

                                    // build user log entry
                                    UserLogEntry userLogEntry = new UserLogEntry();

                                    // Each type casts Data to its own value object and compares
                                    // type-specific fields. Every difference found adds a "so far"
                                    // / "new" message pair to the log entry and marks the run as
                                    // edited.
                                    if (remoteEvent.Type == AppointmentType.Event)
                                    {
                                        var newEvent = (Education.VOs.Event)remoteEvent.Data;
                                        var oldEvent = (Education.VOs.Event)localEvent.Data;

                                        userLogEntry.Type = UserLogEntryType.Event;
                                        userLogEntry.Action = UserLogEntryAction.Updated;
                                        userLogEntry.Anchor = localEvent.Key.ToString();
                                        userLogEntry.AnchorDate = DateTime.MinValue;
                                        userLogEntry.Created = DateTime.Now;
                                        userLogEntry.IsRead = false;
                                        // The title names the appointment by its old description
                                        // when there is one, and falls back to the generic
                                        // calendar text otherwise.
                                        if (!string.IsNullOrEmpty(localEvent.Description))
                                            userLogEntry.Title = string.Format(AppResources.was_updated, localEvent.Description);
                                        else
                                            userLogEntry.Title = AppResources.calendar_was_updated;

                                        if (!remoteEvent.Description.Equals(localEvent.Description))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.title_so_far, localEvent.Description), string.Format(AppResources.title_new, remoteEvent.Description));
                                            isUserLogEntryEdited = true;
                                        }

                                        // Dates are compared as UTC instants, so a change in
                                        // DateTimeKind that keeps the same instant is not
                                        // reported. Events show times with the "g" short date and
                                        // time format.
                                        if (!remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) || !remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime()))
                                        {
                                            var oldDates = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            var newDates = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, oldDates),string.Format(AppResources.date_new, newDates));
                                            isUserLogEntryEdited = true;
                                        }

                                        // Fields whose new value is null or empty are not
                                        // reported, so clearing a lecturer, course or room
                                        // produces no message.
                                        if (!String.IsNullOrEmpty(newEvent.LecturerDisplayname) && !newEvent.LecturerDisplayname.Equals(oldEvent.LecturerDisplayname))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.lecturer_so_far, oldEvent.LecturerDisplayname), string.Format(AppResources.lecturer_new, newEvent.LecturerDisplayname));
                                            isUserLogEntryEdited = true;
                                        }

                                        // A content change adds only a generic "content updated"
                                        // line under the "new" key and does not show the texts.
                                        if (!newEvent.Content.Equals(oldEvent.Content))
                                        {
                                            userLogEntry.MessagesKeyValue.Add("new", AppResources.content_updated);
                                            isUserLogEntryEdited = true;
                                        }

                                        // The participant note is compared only when the new event
                                        // reports that a note is available.
                                        if (newEvent.NoteAvailable && !newEvent.NoteParticipant.Equals(oldEvent.NoteParticipant))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.note_so_far, oldEvent.NoteParticipant), string.Format(AppResources.note_new, newEvent.NoteParticipant));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newEvent.CourseTitle) && !newEvent.CourseTitle.Equals(oldEvent.CourseTitle))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.course_so_far, oldEvent.CourseTitle), string.Format(AppResources.course_new, newEvent.CourseTitle));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newEvent.RoomDescription) && !newEvent.RoomDescription.Equals(oldEvent.RoomDescription))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.room_so_far, oldEvent.RoomDescription), string.Format(AppResources.room_new, newEvent.RoomDescription));
                                            isUserLogEntryEdited = true;
                                        }
                                    }
                                    else if (remoteEvent.Type == AppointmentType.Operation)
                                    {
                                        // Operations compare the description on the operation
                                        // value object in the message, although the change test
                                        // itself reads the description on the appointment.
                                        var newOperation = (Education.VOs.Operation)remoteEvent.Data;
                                        var oldOperation = (Education.VOs.Operation)localEvent.Data;

                                        userLogEntry.Type = UserLogEntryType.Operation;
                                        userLogEntry.Action = UserLogEntryAction.Updated;
                                        userLogEntry.Anchor = localEvent.Key.ToString();
                                        userLogEntry.AnchorDate = DateTime.MinValue;
                                        userLogEntry.Created = DateTime.Now;
                                        userLogEntry.IsRead = false;
                                        userLogEntry.Title = AppResources.calendar_was_updated;
                                        if (!string.IsNullOrEmpty(localEvent.Description))
                                            userLogEntry.Title = string.Format(AppResources.was_updated, localEvent.Description);
                                        else
                                            userLogEntry.Title = AppResources.calendar_was_updated;

                                        if (!remoteEvent.Description.Equals(localEvent.Description))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.title_so_far, oldOperation.Description), string.Format(AppResources.title_new, newOperation.Description));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) || !remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime()))
                                        {
                                            // Operations are shown with the "d" short date only,
                                            // without times.
                                            var oldDates = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("d", Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            var newDates = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, oldDates), string.Format(AppResources.date_new, newDates));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!string.IsNullOrEmpty(newOperation.TrainerDisplayname) && !newOperation.TrainerDisplayname.Equals(oldOperation.TrainerDisplayname))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.trainer_so_far, oldOperation.TrainerDisplayname), string.Format(AppResources.trainer_new, newOperation.TrainerDisplayname));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newOperation.CourseTitle) && !newOperation.CourseTitle.Equals(oldOperation.CourseTitle))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.course_so_far, oldOperation.CourseTitle), string.Format(AppResources.course_new, newOperation.CourseTitle));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!string.IsNullOrEmpty(newOperation.FacilityDisplayname) && !newOperation.FacilityDisplayname.Equals(oldOperation.FacilityDisplayname))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.facility_so_far, oldOperation.FacilityDisplayname), string.Format(AppResources.facility_new, newOperation.FacilityDisplayname));
                                            isUserLogEntryEdited = true;
                                        }
                                        if (!string.IsNullOrEmpty(newOperation.TrainerMail) && !newOperation.TrainerMail.Equals(oldOperation.TrainerMail))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.trainer_mail_so_far, oldOperation.TrainerMail), string.Format(AppResources.trainer_mail_new, newOperation.TrainerMail));
                                            isUserLogEntryEdited = true;
                                        }
                                        if (!string.IsNullOrEmpty(newOperation.TrainerPhone) && !newOperation.TrainerPhone.Equals(oldOperation.TrainerPhone))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.trainer_phone_so_far, oldOperation.TrainerPhone), string.Format(AppResources.trainer_phone_new, newOperation.TrainerPhone));
                                            isUserLogEntryEdited = true;
                                        }
                                    }
                                    else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                                    {
                                        // Practical training units take their title from
                                        // DescriptionString on the old data object instead of the
                                        // appointment description.
                                        var newPraktikum = (Education.VOs.PracticalTrainingUnit)remoteEvent.Data;
                                        var oldPraktikum = (Education.VOs.PracticalTrainingUnit)localEvent.Data;

                                        userLogEntry.Type = UserLogEntryType.PracticalTrainingUnit;
                                        userLogEntry.Action = UserLogEntryAction.Updated;
                                        userLogEntry.Anchor = localEvent.Key.ToString();
                                        userLogEntry.AnchorDate = DateTime.MinValue;
                                        userLogEntry.Created = DateTime.Now;
                                        userLogEntry.IsRead = false;
                                        if (!string.IsNullOrEmpty(((PracticalTrainingUnit)localEvent.Data).DescriptionString))
                                            userLogEntry.Title = string.Format(AppResources.was_updated, ((PracticalTrainingUnit)localEvent.Data).DescriptionString);
                                        else
                                            userLogEntry.Title = AppResources.calendar_was_updated;

                                        if (!remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) || !remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime()))
                                        {
                                            string oldDates;
                                            string newDates;
                                            // All-day entries are shown by their From date alone
                                            // through the all-day template. Other entries show
                                            // both start and end with times. The old and new sides
                                            // are formatted independently, so a switch between
                                            // all-day and timed is shown in both styles.
                                            if (localEvent.IsAllDay)
                                            {
                                                oldDates = String.Format(AppResources.date_time_from_until_allday, localEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            }
                                            else
                                            {
                                                oldDates = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            }
                                            if (remoteEvent.IsAllDay)
                                            {
                                                newDates = String.Format(AppResources.date_time_from_until_allday, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            }
                                            else
                                            {
                                                newDates = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            }
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, oldDates), string.Format(AppResources.date_new, newDates));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.FacilityDescription) && !newPraktikum.FacilityDescription.Equals(oldPraktikum.FacilityDescription))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.institution_so_far, oldPraktikum.FacilityDescription), string.Format(AppResources.institution_new, newPraktikum.FacilityDescription));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.InstructorName) && !newPraktikum.InstructorName.Equals(oldPraktikum.InstructorName))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.lecturer_so_far, oldPraktikum.InstructorName), string.Format(AppResources.lecturer_new, newPraktikum.InstructorName));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.PracticeInstructorName) && !newPraktikum.PracticeInstructorName.Equals(oldPraktikum.PracticeInstructorName))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.practiceInstructor_so_far, oldPraktikum.PracticeInstructorName), 
                                                                                  string.Format(AppResources.practiceInstructor_new, newPraktikum.PracticeInstructorName));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.CourseDescription) && !newPraktikum.CourseDescription.Equals(oldPraktikum.CourseDescription))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.course_so_far, oldPraktikum.CourseDescription),
                                                                                  string.Format(AppResources.course_new, newPraktikum.CourseDescription));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.Description) && !newPraktikum.Description.Equals(oldPraktikum.Description))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldPraktikum.Description), 
                                                                                  string.Format(AppResources.description_new, newPraktikum.Description));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!String.IsNullOrEmpty(newPraktikum.Content) && !newPraktikum.Content.Equals(oldPraktikum.Content))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.content_so_far, oldPraktikum.Content),
                                                                                  string.Format(AppResources.content_new, newPraktikum.Content));
                                            isUserLogEntryEdited = true;
                                        }
                                    }
                                    else if (remoteEvent.Type == AppointmentType.Absence)
                                    {
                                        // Absences report date changes like practical training
                                        // units, plus any change in the reason text.
                                        var newAbsence = (Education.VOs.Absence)remoteEvent.Data;
                                        var oldAbsence = (Education.VOs.Absence)localEvent.Data;

                                        userLogEntry.Type = UserLogEntryType.Absence;
                                        userLogEntry.Action = UserLogEntryAction.Updated;
                                        userLogEntry.Anchor = localEvent.Key.ToString();
                                        userLogEntry.AnchorDate = DateTime.MinValue;
                                        userLogEntry.Created = DateTime.Now;
                                        userLogEntry.IsRead = false;
                                        if (!string.IsNullOrEmpty(((Absence)localEvent.Data).DescriptionString))
                                            userLogEntry.Title = string.Format(AppResources.was_updated, ((Absence)localEvent.Data).DescriptionString);
                                        else
                                            userLogEntry.Title = AppResources.calendar_was_updated;

                                        if (!remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) || !remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime()))
                                        {
                                            string oldDates;
                                            string newDates;
                                            if (localEvent.IsAllDay)
                                            {
                                                oldDates = String.Format(AppResources.date_time_from_until_allday, localEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            }
                                            else
                                            {
                                                oldDates = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            }
                                            if (remoteEvent.IsAllDay)
                                            {
                                                newDates = String.Format(AppResources.date_time_from_until_allday, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture));
                                            }
                                            else
                                            {
                                                newDates = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture));
                                            }
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, oldDates), string.Format(AppResources.date_new, newDates));
                                            isUserLogEntryEdited = true;
                                        }

                                        if (!string.IsNullOrEmpty(newAbsence.Reason) && !newAbsence.Reason.Equals(oldAbsence.Reason))
                                        {
                                            userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldAbsence.Reason), string.Format(AppResources.description_new, newAbsence.Reason));
                                            isUserLogEntryEdited = true;
                                        }
                                    }

                                    // The log entry is only stored when the remote copy is newer
                                    // and at least one message pair was recorded.
                                    // isUserLogEntryEdited, however, may already be true and still
                                    // counts toward the push notification.
                                    if (isRemoteNewer && userLogEntry.MessagesKeyValue.Count > 0)
                                    {
                                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntry).GetAwaiter();
                                        await BlobCache.UserAccount.Flush().GetAwaiter();
                                    }

                                } // if (remoteEvent...)

                                // Skips the new-entry handling below for keys that already had a
                                // snapshot.
                                continue;
                            }

                            // new remote entry, unless its deletion was already logged today
                            var userLogEntries = await BlobCache.UserAccount.GetAllObjects<UserLogEntry>().GetAwaiter();
                            // A Deleted log for this key created today means the appointment was
                            // removed during the current day. Such an appointment is not
                            // re-imported or counted. A deletion logged on an earlier day, or none
                            // at all, lets it be treated as new again.
                            var deletedLogEntry = userLogEntries.Where(userLogEntry => userLogEntry.RelatedKey == remoteEvent.Key
                                                                                       && userLogEntry.Action == UserLogEntryAction.Deleted).FirstOrDefault();
                            bool isNewEntry = false;
                            if (deletedLogEntry == null)
                            {
                                isNewEntry = true;
                            }
                            else
                            {
                                isNewEntry = deletedLogEntry.Created.Date != DateTime.Today;
                            }

                            if (!isNewEntry)
                                continue;

                            // Unknown types are not counted and get no import line, but they are
                            // still snapshotted below.
                            if (remoteEvent.Type == AppointmentType.Event)
                            {
                                persistAppointmentLogEventCount++;
                                newEvents.Add(remoteEvent, String.Format(AppResources.event_import_string, remoteEvent.Description, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.Operation)
                            {
                                persistAppointmentLogOperationCount++;
                                // Operations are listed with dates only, in "d" format taken from
                                // the Date part.
                                newOperations.Add(remoteEvent, String.Format(AppResources.operation_import_string, remoteEvent.Description, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                            {
                                persistAppointmentLogPracticalTrainingUnitCount++;
                                // All-day practical training units use the all-day template with
                                // only the start date. Timed units show both start and end with
                                // times.
                                if (remoteEvent.IsAllDay)
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, String.Format(AppResources.practicaltrainingunit_import_string_allday, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                                }
                                else
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, String.Format(AppResources.practicaltrainingunit_import_string, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                                }
                            }
                            else if (remoteEvent.Type == AppointmentType.Absence)
                            {
                                persistAppointmentLogAbsencesCount++;

                                if (remoteEvent.IsAllDay)
                                {
                                    newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string_allday, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                                }
                                else
                                {
                                    // A timed absence that spans several calendar days is listed
                                    // with short dates only, and the text in
                                    // AppResources.timesuffix is removed from the formatted line.
                                    // A single-day absence shows start and end with times.
                                    if (remoteEvent.From.Date != remoteEvent.To.Date)
                                    {
                                        newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string_moredays, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("d", Thread.CurrentThread.CurrentCulture)).Replace(AppResources.timesuffix, string.Empty));
                                    }
                                    else
                                    {
                                        newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                                    }
                                }
                            }
                            else if (remoteEvent.Type == AppointmentType.Vacation)
                            {
                                persistAppointmentLogVacationCount++;
                                newVacations.Add(remoteEvent, String.Format(AppResources.vacation_import_string, remoteEvent.Description, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                            }

                            // Every new appointment gets a snapshot keyed by its appointment key.
                            // Later runs then find it on the update path, and the deletion pass
                            // can detect when it disappears.
                            await
                                BlobCache.UserAccount.InsertObject<PersistAppointmentLogEntry>(remoteEvent.Key.ToString(),
                                    new PersistAppointmentLogEntry { Created = DateTime.Now, Appointment = remoteEvent });
                            await BlobCache.UserAccount.Flush().GetAwaiter();

                            // refresh entries data
                            existingPersistedEntries = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>().GetAwaiter();
                        }
                    }
                    else
                    {
                        // First-run path: every remote appointment counts as new per type and is
                        // snapshotted, with the same formatting as the branch above.
                        foreach (var remoteEvent in remoteData)
                        {
                            if (remoteEvent.Type == AppointmentType.Event)
                            {
                                persistAppointmentLogEventCount++;
                                newEvents.Add(remoteEvent, String.Format(AppResources.event_import_string, remoteEvent.Description, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.Operation)
                            {
                                persistAppointmentLogOperationCount++;
                                newOperations.Add(remoteEvent, String.Format(AppResources.operation_import_string, remoteEvent.Description, remoteEvent.From.Date.ToString("d"), remoteEvent.To.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                            {
                                persistAppointmentLogPracticalTrainingUnitCount++;
                                if (remoteEvent.IsAllDay)
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, String.Format(AppResources.practicaltrainingunit_import_string_allday, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                                }
                                else
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, String.Format(AppResources.practicaltrainingunit_import_string, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                                }
                            }
                            else if (remoteEvent.Type == AppointmentType.Absence)
                            {
                                persistAppointmentLogAbsencesCount++;

                                if (remoteEvent.IsAllDay)
                                {
                                    newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string_allday, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                                }
                                else
                                {
                                    if (remoteEvent.From.Date != remoteEvent.To.Date)
                                    {
                                        newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string_moredays, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.Date.ToString("d", Thread.CurrentThread.CurrentCulture)).Replace(AppResources.timesuffix, string.Empty));
                                    }
                                    else
                                    {
                                        newAbsences.Add(remoteEvent, String.Format(AppResources.absence_import_string, ((Absence)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", Thread.CurrentThread.CurrentCulture)));
                                    }
                                }
                            }
                            else if (remoteEvent.Type == AppointmentType.Vacation)
                            {
                                persistAppointmentLogVacationCount++;
                                newVacations.Add(remoteEvent, String.Format(AppResources.vacation_import_string, remoteEvent.Description, remoteEvent.From.Date.ToString("d", Thread.CurrentThread.CurrentCulture), remoteEvent.To.Date.ToString("d", Thread.CurrentThread.CurrentCulture)));
                            }

                            await
                                BlobCache.UserAccount.InsertObject<PersistAppointmentLogEntry>(remoteEvent.Key.ToString(),
                                    new PersistAppointmentLogEntry { Created = DateTime.Now, Appointment = remoteEvent });
                            await BlobCache.UserAccount.Flush().GetAwaiter();

                            // refresh entries data
                            existingPersistedEntries = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>().GetAwaiter();
                        }
                    }

                    // Each type with at least one new item produces exactly one Created log. Its
                    // lines are sorted by From, and its range label comes from GetRangeString.
                    if (persistAppointmentLogEventCount > 0)
                    {
                        UserLogEntry userLogEntryEvent = new UserLogEntry
                        {
                            Type = UserLogEntryType.Event,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            Anchor = null,
                            AnchorDate = DateTime.MinValue,
                            IsRead = false,
                            Title = AppResources.calendar_was_updated
                        };

                        // The ordered pairs feed two parallel lists: the appointments go to the
                        // range label, and the formatted lines are joined with newlines. The
                        // trailing CR or LF is trimmed.
                        var orderedEventsList = newEvents.OrderBy(d => d.Key.From).ToList();
                        var orderedDescriptionsList = new List<string>();
                        var orderedEventForRangeList = new List<Education.VOs.AppointmentBase>();

                        if (null != orderedEventsList)
                        {
                            foreach (var keyValue in orderedEventsList)
                            {
                                orderedEventForRangeList.Add(keyValue.Key);
                                orderedDescriptionsList.Add(keyValue.Value);
                            }
                        }

                        var rangeString = GetRangeString(orderedEventForRangeList);
                        var descriptionString = String.Join("\n", orderedDescriptionsList.ToArray()).TrimEnd(new char[] { '\r', '\n' });

                        // A single import points the log's Anchor at that appointment's key, so
                        // the entry can lead straight to it, and uses the detailed template.
                        if (persistAppointmentLogEventCount == 1) {
                            userLogEntryEvent.MessagesKeyValue.Add("new", String.Format(AppResources.event_imported_detail, rangeString, descriptionString));
                            // With exactly one entry, First returns it; the ordering only matters
                            // for larger maps.
                            var oldestEvent = newEvents.OrderBy(d => d.Key).First();
                            userLogEntryEvent.Anchor = oldestEvent.Key.Key.ToString();
                            userLogEntryEvent.AnchorDate = DateTime.MinValue;
                        } else {
                            // Several imports have no single anchor key. AnchorDate instead holds
                            // the date of the earliest new item.
                            var oldestEvent = newEvents.OrderBy(d => d.Key.From).First();
                            userLogEntryEvent.Anchor = null;
                            userLogEntryEvent.AnchorDate = oldestEvent.Key.From.Date;
                            // Up to five imports list every line, and more than five give only the
                            // count and range. For example, 3 new events show three description
                            // lines, while 7 show just "7" and the month label.
                            if (persistAppointmentLogEventCount > 5) {
                                userLogEntryEvent.MessagesKeyValue.Add("new", String.Format(AppResources.events_imported, persistAppointmentLogEventCount, rangeString));
                            } else {
                                userLogEntryEvent.MessagesKeyValue.Add("new", String.Format(AppResources.events_imported_detail, persistAppointmentLogEventCount, rangeString, descriptionString));
                            }
                        }

                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryEvent).GetAwaiter();
                        await BlobCache.UserAccount.Flush().GetAwaiter();
                    }

                    // Operations use the same single, up-to-five and over-five scheme as events,
                    // with operation texts.
                    if (persistAppointmentLogOperationCount > 0)
                    {
                        UserLogEntry userLogEntryOperation = new UserLogEntry
                        {
                            Type = UserLogEntryType.Operation,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            Anchor = null,
                            AnchorDate = DateTime.MinValue,
                            IsRead = false,
                            Title = AppResources.calendar_was_updated
                        };

                        var orderedOperationsList = newOperations.OrderBy(d => d.Key.From).ToList();
                        var orderedDescriptionsList = new List<string>();
                        var orderedOperationsForRangeList = new List<Education.VOs.AppointmentBase>();

                        if (null != orderedOperationsList)
                        {
                            foreach (var keyValue in orderedOperationsList)
                            {
                                orderedOperationsForRangeList.Add(keyValue.Key);
                                orderedDescriptionsList.Add(keyValue.Value);
                            }
                        }

                        var rangeString = GetRangeString(orderedOperationsForRangeList);
                        var descriptionString = String.Join("\n", orderedDescriptionsList.ToArray()).TrimEnd(new char[] { '\r', '\n' });

                        if (persistAppointmentLogOperationCount == 1)
                        {
                            userLogEntryOperation.MessagesKeyValue.Add("new", String.Format(AppResources.operation_imported_detail, rangeString, descriptionString));
                            var oldestOperation = newOperations.OrderBy(d => d.Key).First();
                            userLogEntryOperation.Anchor = oldestOperation.Key.Key.ToString();
                            userLogEntryOperation.AnchorDate = DateTime.MinValue;
                        }
                        else
                        {
                            var oldestOperation = newOperations.OrderBy(d => d.Key.From).First();
                            userLogEntryOperation.Anchor = null;
                            userLogEntryOperation.AnchorDate = oldestOperation.Key.From.Date;
                            if (persistAppointmentLogOperationCount > 5)
                            {
                                userLogEntryOperation.MessagesKeyValue.Add("new", String.Format(AppResources.operations_imported, persistAppointmentLogOperationCount, rangeString));
                            }
                            else
                            {
                                userLogEntryOperation.MessagesKeyValue.Add("new", String.Format(AppResources.operations_imported_detail, persistAppointmentLogOperationCount, rangeString, descriptionString));
                            }
                        }

                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryOperation).GetAwaiter();
                        await BlobCache.UserAccount.Flush().GetAwaiter();
                    }

                    // Practical training units follow the same summary scheme; their lines already
                    // carry the all-day or timed format chosen during import.
                    if (persistAppointmentLogPracticalTrainingUnitCount > 0)
                    {
                        UserLogEntry userLogEntryPracticalTrainingUnit = new UserLogEntry
                        {
                            Type = UserLogEntryType.PracticalTrainingUnit,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            Anchor = null,
                            AnchorDate = DateTime.MinValue,
                            IsRead = false,
                            Title = AppResources.calendar_was_updated
                        };

                        var orderedPraktikumList = newPracticalTrainingUnits.OrderBy(d => d.Key.From).ToList();
                        var orderedDescriptionsList = new List<string>();
                        var orderedPracticalTrainingUnitForRangeList = new List<Education.VOs.AppointmentBase>();

                        if (null != orderedPraktikumList)
                        {
                            foreach (var keyValue in orderedPraktikumList)
                            {
                                orderedPracticalTrainingUnitForRangeList.Add(keyValue.Key);
                                orderedDescriptionsList.Add(keyValue.Value);
                            }
                        }

                        var rangeString = GetRangeString(orderedPracticalTrainingUnitForRangeList);
                        var descriptionString = String.Join("\n", orderedDescriptionsList.ToArray()).TrimEnd(new char[] { '\r', '\n' });

                        if (persistAppointmentLogPracticalTrainingUnitCount == 1)
                        {
                            userLogEntryPracticalTrainingUnit.MessagesKeyValue.Add("new", String.Format(AppResources.practicaltrainingunit_imported_detail, rangeString, descriptionString));
                            var oldestPraktikum = newPracticalTrainingUnits.OrderBy(d => d.Key).First();
                            userLogEntryPracticalTrainingUnit.Anchor = (oldestPraktikum.Key.Key).ToString();
                            userLogEntryPracticalTrainingUnit.AnchorDate = DateTime.MinValue;
                        }
                        else
                        {
                            var oldestPraktikum = newPracticalTrainingUnits.OrderBy(d => d.Key.From).First();
                            userLogEntryPracticalTrainingUnit.Anchor = null;
                            userLogEntryPracticalTrainingUnit.AnchorDate = oldestPraktikum.Key.From.Date;
                            if (persistAppointmentLogPracticalTrainingUnitCount > 5)
                            {
                                userLogEntryPracticalTrainingUnit.MessagesKeyValue.Add("new", String.Format(AppResources.practicaltrainingunits_imported, persistAppointmentLogPracticalTrainingUnitCount, rangeString));
                            }
                            else
                            {
                                userLogEntryPracticalTrainingUnit.MessagesKeyValue.Add("new", String.Format(AppResources.practicaltrainingunits_imported_detail, persistAppointmentLogPracticalTrainingUnitCount, rangeString, descriptionString));
                            }
                        }

                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryPracticalTrainingUnit).GetAwaiter();
                        await BlobCache.UserAccount.Flush().GetAwaiter();
                    }

                    // Absences follow the same summary scheme, using the one-day, several-day or
                    // all-day lines built earlier.
                    if (persistAppointmentLogAbsencesCount > 0)
                    {
                        UserLogEntry userLogEntryAbsences = new UserLogEntry
                        {
                            Type = UserLogEntryType.Absence,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            Anchor = null,
                            AnchorDate = DateTime.MinValue,
                            IsRead = false,
                            Title = AppResources.calendar_was_updated
                        };

                        var orderedAbsencesList = newAbsences.OrderBy(d => d.Key.From).ToList();
                        var orderedDescriptionsList = new List<string>();
                        var orderedAbsencesForRangeList = new List<Education.VOs.AppointmentBase>();

                        if (null != orderedAbsencesList)
                        {
                            foreach (var keyValue in orderedAbsencesList)
                            {
                                orderedAbsencesForRangeList.Add(keyValue.Key);
                                orderedDescriptionsList.Add(keyValue.Value);
                            }
                        }

                        var rangeString = GetRangeString(orderedAbsencesForRangeList);
                        var descriptionString = String.Join("\n", orderedDescriptionsList.ToArray()).TrimEnd(new char[] { '\r', '\n' });

                        if (persistAppointmentLogAbsencesCount == 1)
                        {
                            userLogEntryAbsences.MessagesKeyValue.Add("new", String.Format(AppResources.absence_imported_detail, rangeString, descriptionString));
                            var oldestAbsence = newAbsences.OrderBy(d => d.Key).First();
                            userLogEntryAbsences.Anchor = oldestAbsence.Key.Key.ToString();
                            userLogEntryAbsences.AnchorDate = DateTime.MinValue;
                        }
                        else
                        {
                            var oldestAbsence = newAbsences.OrderBy(d => d.Key.From).First();
                            userLogEntryAbsences.Anchor = null;
                            userLogEntryAbsences.AnchorDate = oldestAbsence.Key.From.Date;
                            if (persistAppointmentLogAbsencesCount > 5)
                            {
                                userLogEntryAbsences.MessagesKeyValue.Add("new", String.Format(AppResources.absences_imported, persistAppointmentLogAbsencesCount, rangeString));
                            }
                            else
                            {
                                userLogEntryAbsences.MessagesKeyValue.Add("new", String.Format(AppResources.absences_imported_detail, persistAppointmentLogAbsencesCount, rangeString, descriptionString));
                            }
                        }

                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryAbsences).GetAwaiter();
                        await BlobCache.UserAccount.Flush().GetAwaiter();
                    }

                    // Vacations follow the same summary scheme, with their date-only import lines.
                    if (persistAppointmentLogVacationCount > 0)
                    {
                        UserLogEntry userLogEntryVacation = new UserLogEntry
                        {
                            Type = UserLogEntryType.Vacation,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            Anchor = null,
                            AnchorDate = DateTime.MinValue,
                            IsRead = false,
                            Title = AppResources.calendar_was_updated
                        };

                        var orderedVacationsList = newVacations.OrderBy(d => d.Key.From).ToList();
                        var orderedDescriptionsList = new List<string>();
                        var orderedVacationsForRangeList = new List<Education.VOs.AppointmentBase>();

                        if (null != orderedVacationsList)
                        {
                            foreach (var keyValue in orderedVacationsList)
                            {
                                orderedVacationsForRangeList.Add(keyValue.Key);
                                orderedDescriptionsList.Add(keyValue.Value);
                            }
                        }

                        var rangeString = GetRangeString(orderedVacationsForRangeList);
                        var descriptionString = String.Join("\n", orderedDescriptionsList.ToArray()).TrimEnd(new char[] { '\r', '\n' });

                        if (persistAppointmentLogVacationCount == 1)
                        {
                            userLogEntryVacation.MessagesKeyValue.Add("new", String.Format(AppResources.vacation_imported_detail, rangeString, descriptionString));
                            var oldestVacation = newVacations.OrderBy(d => d.Key).First();
                            userLogEntryVacation.Anchor = oldestVacation.Key.Key.ToString();
                            userLogEntryVacation.AnchorDate = DateTime.MinValue;
                        }
                        else
                        {
                            var oldestAbsence = newVacations.OrderBy(d => d.Key.From).First();
                            userLogEntryVacation.Anchor = null;
                            userLogEntryVacation.AnchorDate = oldestAbsence.Key.From.Date;
                            if (persistAppointmentLogVacationCount > 5)
                            {
                                userLogEntryVacation.MessagesKeyValue.Add("new", String.Format(AppResources.vacations_imported, persistAppointmentLogVacationCount, rangeString));
                            }
                            else
                            {
                                userLogEntryVacation.MessagesKeyValue.Add("new", String.Format(AppResources.vacations_imported_detail, persistAppointmentLogVacationCount, rangeString, descriptionString));
                            }
                        }

                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryVacation).GetAwaiter();
                        await BlobCache.UserAccount.Flush().GetAwaiter();
                    }
                }

                // checks if user log entry already exists
                var existingPersistedEntriesList = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>().GetAwaiter();
                // The deletion pass reloads all snapshots, including those written in this run, so
                // new appointments are present and are not reported as deleted.
                if (existingPersistedEntriesList.Any())
                {
                    // Without remote data there is nothing to compare against, so no snapshot is
                    // treated as deleted.
                    if (null != remoteData)
                        foreach (var local in existingPersistedEntriesList)
                        {
                            // Only snapshots whose key is absent from the remote data are
                            // candidates for a Deleted log.
                            if (remoteData.Where(remoteEntry => remoteEntry.Key == local.Appointment.Key).FirstOrDefault() == null)
                            {
                                // The snapshot must lie fully inside the requested range.
                                // Appointments that start before rangeFrom or end after rangeTo
                                // are kept, since this fetch may not cover them.
                                if (local.Appointment.From >= rangeFrom && local.Appointment.To <= rangeTo)
                                {
                                    // RelatedKey carries the removed appointment's key. The
                                    // new-entry check above searches by it to keep an appointment
                                    // deleted today from being re-imported.
                                    UserLogEntry userLogEntry = new UserLogEntry
                                    {
                                        Action = UserLogEntryAction.Deleted,
                                        Created = DateTime.Now,
                                        Anchor = null,
                                        AnchorDate = DateTime.MinValue,
                                        RelatedKey = local.Appointment.Key,
                                        IsRead = false,
                                        Title = AppResources.calendar_was_updated
                                    };

                                    // Each type adds a message naming the removed item and its old
                                    // span in "d" dates.
                                    if (local.Appointment.Type == AppointmentType.Operation)
                                    {
                                        userLogEntry.Type = UserLogEntryType.Operation;
                                        var oldDates = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.operation_deleted, local.Appointment.Description), string.Format(AppResources.time_span, oldDates));
                                        isUserLogEntryEdited = true;
                                    }
                                    else if (local.Appointment.Type == AppointmentType.Event)
                                    {
                                        userLogEntry.Type = UserLogEntryType.Event;
                                        var oldDates = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.event_deleted, local.Appointment.Description), string.Format(AppResources.time_span, oldDates));
                                        isUserLogEntryEdited = true;
                                    }
                                    else if (local.Appointment.Type == AppointmentType.PracticalTrainingUnit)
                                    {
                                        userLogEntry.Type = UserLogEntryType.PracticalTrainingUnit;
                                        var oldDates = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.practicaltrainingunit_deleted, ((PracticalTrainingUnit)local.Appointment.Data).Description), string.Format(AppResources.time_span, oldDates));
                                        isUserLogEntryEdited = true;
                                    }
                                    else if (local.Appointment.Type == AppointmentType.Absence)
                                    {
                                        userLogEntry.Type = UserLogEntryType.Absence;
                                        var date = "";
                                        // All-day absences show only their start date. Others show
                                        // the start and end dates.
                                        if (local.Appointment.IsAllDay)
                                        {
                                            date = String.Format(AppResources.date_time_from_until_allday, local.Appointment.From.ToString("d", Thread.CurrentThread.CurrentCulture));
                                        }
                                        else
                                        {
                                            date = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", Thread.CurrentThread.CurrentCulture));
                                        }
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.absence_deleted, ((Absence)local.Appointment.Data).Reason), string.Format(AppResources.time_span, date));
                                        isUserLogEntryEdited = true;
                                    }
                                    else if (local.Appointment.Type == AppointmentType.Vacation)
                                    {
                                        // Vacations get only their type, with no message pair, but
                                        // they still mark the run as edited.
                                        userLogEntry.Type = UserLogEntryType.Vacation;
                                        isUserLogEntryEdited = true;
                                    }

                                    //remove entry
                                    await BlobCache.UserAccount.InvalidateObject<PersistAppointmentLogEntry>(local.Appointment.Key.ToString()).GetAwaiter();
                                    // The snapshot is invalidated before the Deleted log is
                                    // stored, so a later run does not report the same removal
                                    // again.
                                    await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntry).GetAwaiter();
                                    await BlobCache.UserAccount.Flush().GetAwaiter();
                                }
                            }
                        }
                }


                // Notifications are built only for push requests; interactive callers always get
                // null after the cache work.
                if (isPushRequest)
                {
                    // Sums only new imports. Updates and deletions reach the notification through
                    // isUserLogEntryEdited.
                    int totalItemsCount = persistAppointmentLogVacationCount
                                            + persistAppointmentLogOperationCount
                                            + persistAppointmentLogEventCount
                                            + persistAppointmentLogPracticalTrainingUnitCount
                                            + persistAppointmentLogAbsencesCount;
                    // A notification is returned when something new was imported, or when any
                    // update difference or deletion was recorded, even if that update log was not
                    // stored.
                    if ((totalItemsCount) > 0 || isUserLogEntryEdited)
                    {

                        InstantNotification instantNotification = new InstantNotification
                        {
                            Type = "appointment",
                        };

                        if (totalItemsCount == 1)
                        {
                            instantNotification.Title = AppResources.your_calendar_has_been_updated;
                            instantNotification.Content = AppResources.click_to_show;
                        }
                        else
                        {
                            instantNotification.Title = AppResources.your_calendar_has_been_updated;
                            instantNotification.Content = AppResources.click_to_show;
                        }

                        // Returning here still runs the finally block, so the guard is cleared and
                        // the cache flushed.
                        return instantNotification;
                    }
                }

            }
            catch (Exception exc)
            {
                // Any exception, including bad range strings or a failing cache call, ends the run
                // with null. Work already flushed stays in the cache.
                return null;
            }
            finally
            {
                // Clears the re-entry guard before the final flush, so a failing flush cannot
                // leave later calls blocked.
                _isCheckPersistAppointmentLogRunning = false;
                await BlobCache.UserAccount.Flush().GetAwaiter();
            }

            return null;
        }

        /// <summary>
        /// Reconciles fetched messages with PersistMessageLogEntry snapshots keyed by message key.
        /// Changed messages replace their snapshot and add an Updated log, and unknown messages are
        /// snapshotted and summarized in one Created log. Unlike the appointment path, it has no
        /// stale check, no deletion pass and no deleted-today filter. For push requests with
        /// changes it returns a "message" notification; otherwise, while another run is active, or
        /// on error it returns null.
        /// </summary>
        public async Task<InstantNotification> CheckPersistMessageLog(IEnumerable<Message> remoteMessages, bool isPushRequest = false)
        {
            // An overlapping call returns null immediately, with no cache access.
            if (_isCheckPersistMessageLogRunning)
                return null;

            try
            {
                bool isUserLogEntryEdited = false;

                _isCheckPersistMessageLogRunning = true;
                List<string> newMessages = new List<string>();
                int persistMessageLogCount = 0;
                string importedSubject = null;

                if (null != remoteMessages)
                {
                    // checks if user log entry already exists
                    var existingPersistedEntries = await BlobCache.UserAccount.GetAllObjects<PersistMessageLogEntry>().GetAwaiter();
                    // Without any snapshot, every remote message is imported as new in the else
                    // branch.
                    if (existingPersistedEntries.Any())
                    {

                        foreach (var remoteMessage in remoteMessages)
                        {

                            // local log already saved
                            if (existingPersistedEntries.Any(e => e.Message.Key == remoteMessage.Key))
                            {
                                // but maybe updated?
                                var one = existingPersistedEntries.Where(x => x.Message.Key == remoteMessage.Key)
                                                                  .OrderByDescending(x => x.Created).FirstOrDefault();

                                var localMessage = one.Message;
                                // A message equal to its snapshot is skipped. Any difference
                                // replaces the snapshot and always stores an Updated log, even
                                // when none of the fields checked below differ.
                                if (!localMessage.Equals(remoteMessage))
                                {
                                    // update local log
                                    one.Created = DateTime.Now;
                                    one.Message = remoteMessage;
                                    // Replaces the snapshot under the same key, and adds the
                                    // subject to newMessages so updated messages also count toward
                                    // the notification.
                                    await BlobCache.UserAccount.InsertObject<PersistMessageLogEntry>(localMessage.Key, one).GetAwaiter();
                                    newMessages.Add(remoteMessage.Subject);

                                    // The Anchor is the message key, so the log entry can refer
                                    // back to the message.
                                    UserLogEntry userLogEntry = new UserLogEntry
                                    {
                                        Type = UserLogEntryType.Message,
                                        Action = UserLogEntryAction.Updated,
                                        Created = DateTime.Now,
                                        Anchor = localMessage.Key,
                                        IsRead = false,
                                        Title = AppResources.message_was_updated
                                    };

                                    if (!remoteMessage.Subject.Equals(localMessage.Subject))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.subject_so_far, localMessage.Subject), string.Format(AppResources.subject_new, remoteMessage.Subject));
                                        isUserLogEntryEdited = true;
                                    }
                                    if (!remoteMessage.Content.Equals(localMessage.Content))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.content_so_far, localMessage.Content), string.Format(AppResources.content_new, remoteMessage.Content));
                                        isUserLogEntryEdited = true;
                                    }
                                    // A sender change is reported only when both senders are
                                    // non-empty, they differ, and the new value is not the
                                    // localized "no sender" text.
                                    if (!String.IsNullOrEmpty(remoteMessage.Sender) && !String.IsNullOrEmpty(localMessage.Sender) &&
                                        !remoteMessage.Sender.Equals(localMessage.Sender) && !remoteMessage.Sender.Equals(AppResources.no_sender))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.sender_so_far, localMessage.Sender), string.Format(AppResources.sender_new, remoteMessage.Sender));
                                        isUserLogEntryEdited = true;
                                    }

                                    // Creation dates are compared as UTC instants and shown with
                                    // the default DateTime formatting of string.Format.
                                    if (!remoteMessage.CreationDate.ToUniversalTime().Equals(localMessage.CreationDate.ToUniversalTime()))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, localMessage.CreationDate), string.Format(AppResources.date_new, remoteMessage.CreationDate));
                                        isUserLogEntryEdited = true;
                                    }

                                    await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntry).GetAwaiter();
                                }
                                // Updated messages never reach the import code below and do not
                                // raise persistMessageLogCount.
                                continue;
                            }
                            
                            // track actual insert
                            await BlobCache.UserAccount.InsertObject<PersistMessageLogEntry>(remoteMessage.Key,
                                new PersistMessageLogEntry { Created = DateTime.Now, Message = remoteMessage });
                            // importedSubject keeps the subject of the last imported message; with
                            // a count of one, that is the only new message.
                            newMessages.Add(importedSubject = remoteMessage.Subject);
                            persistMessageLogCount += 1;
                        }
                    }
                    else
                    {
                        // First-run path: every remote message gets a snapshot and counts as
                        // imported.
                        foreach (var remoteMessage in remoteMessages)
                        {
                            await
                                BlobCache.UserAccount.InsertObject<PersistMessageLogEntry>(remoteMessage.Key,
                                    new PersistMessageLogEntry { Created = DateTime.Now, Message = remoteMessage });
                            newMessages.Add(importedSubject = remoteMessage.Subject);
                            persistMessageLogCount += 1;
                        }
                    }

                    // One Created log covers all imports. For example, a single import names its
                    // subject, while 4 imports only give the count 4.
                    if (persistMessageLogCount > 0)
                    {
                        UserLogEntry userLogEntryMessage = new UserLogEntry
                        {
                            Type = UserLogEntryType.Message,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            IsRead = false,
                            Title = AppResources.messages_were_updated
                        };

                        // With exactly one import, importedSubject holds that message's subject.
                        if (persistMessageLogCount == 1)
                        {
                            userLogEntryMessage.MessagesKeyValue.Add("new", String.Format(AppResources.message_imported, importedSubject));
                        }
                        else
                        {
                            userLogEntryMessage.MessagesKeyValue.Add("new", String.Format(AppResources.messages_imported, persistMessageLogCount));
                        }


                        await BlobCache.UserAccount.InsertObject<UserLogEntry>(KeyHelper.InsecureRandom(), userLogEntryMessage).GetAwaiter();
                    }
                }

                // newMessages holds both new and updated subjects, so a run with only updates
                // still notifies.
                if (isPushRequest && (newMessages.Count > 0 || isUserLogEntryEdited))
                {
                    InstantNotification instantNotification = new InstantNotification
                    {
                        Type = "message",
                    };

                    // The singular title is chosen when exactly one message was new or updated.
                    if (newMessages.Count == 1)
                    {
                        instantNotification.Title = AppResources.you_have_a_new_message;
                        instantNotification.Content = AppResources.click_to_show;
                    }
                    else
                    {
                        instantNotification.Title = AppResources.you_have_new_messages_empty;
                        instantNotification.Content = AppResources.click_to_show;
                    }

                    // Any recorded field change overrides the title with the "messages were
                    // updated" text; the content stays the same.
                    if (isUserLogEntryEdited)
                    {
                        instantNotification.Title = AppResources.messages_were_updated;
                    }

                    return instantNotification;
                }
            }
            catch (Exception exc)
            {
                // Any exception results in null; snapshots and logs inserted before the failure
                // stay in the cache.
                return null;
            }
            finally
            {
                _isCheckPersistMessageLogRunning = false;
            }

            return null;            
        }

        /// <summary>
        /// Returns the per-user message list through GetAndFetchLatest. The observable can emit the
        /// cached list and then the fetched list, so subscribers must handle two emissions.
        /// forceUpdate makes the fetch predicate always true.
        /// </summary>
        public IObservable<IEnumerable<Message>> GetMessages(bool forceUpdate = false)
        {
            IObservable<IEnumerable<Message>> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyMessages(),
                    () => EsWsManager.GetMessages(),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                // Without forceUpdate, the service is only called when the cached value is older
                // than the Register.CacheHours/CacheMinutes/CacheSeconds interval. For example, a
                // 0h 5m 0s setting refetches only cache entries older than five minutes.
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyMessages(),
                    () => EsWsManager.GetMessages(),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds);  },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// Same cache-then-fetch pattern as GetMessages, keyed by user and by the exact from/to
        /// strings. A fetched list can then be handed to CheckPersistAppointmentLog with the same
        /// range strings.
        /// </summary>
        public IObservable<IEnumerable<AppointmentBase>> GetCalendarAppointments(string from, string to, bool forceUpdate = false)
        {
            IObservable<IEnumerable<AppointmentBase>> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyCalendarAppointments(from, to),
                    () => EsWsManager.GetCalendarAppointments(from, to),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(
                    GetCacheKeyCalendarAppointments(from, to),
                    () => EsWsManager.GetCalendarAppointments(from, to),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// Passes the request straight to the web-service manager; failures reach the caller. The
        /// following single-item getters work the same way.
        /// </summary>
        public new async Task<Event> GetEvent(Guid? id)
        {
            try
            {
                return await EsWsManager.GetEvent(id);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Returns false without calling the service when no user is signed in.
        /// ConfigureAwait(false) means the continuation does not return to the calling thread.
        /// </summary>
        public new async Task<bool> CreateAbsenceAsync(Dictionary<string, string> parameters)
        {
            try
            {
                if (null != await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false))
                {
                    return await EsWsManager.CreateAbsenceAsync(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw (e);
            }
            return false;
        }

        public new async Task<CheckResult> ConfirmParticipation(Guid eventId)
        {
            try
            {
                return await EsWsManager.ConfirmParticipation(eventId);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        public new async Task<bool> GetShowUserCodeOption()
        {
            try
            {
                return await EsWsManager.GetShowUserCodeOption().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Unlike most wrappers here, any failure yields false instead of an exception, so the
        /// option is off when the service cannot be reached.
        /// </summary>
        public new async Task<bool> GetConfirmParticipationOption()
        {
            try
            {
                return await EsWsManager.GetConfirmParticipationOption().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any failure yields false, which turns absence creation off.
        /// </summary>
        public new async Task<bool> GetCreateAbsencesOption()
        {
            try
            {
                return await EsWsManager.GetCreateAbsencesOption().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public new async Task<int> GetAbsencesPeriod()
        {
            try
            {
                return await EsWsManager.GetAbsencesPeriod();
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

		public new async Task<Operation> GetOperation(Guid? id)
        {
            try
            {
                return await EsWsManager.GetOperation(id);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        public new async Task<PracticalTrainingUnit> GetPracticalTrainingUnit(Guid? id)
        {
            try
            {
                return await EsWsManager.GetPracticalTrainingUnit(id);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        public new async Task<Absence> GetAbsence(Guid? id)
        {
            try
            {
                return await EsWsManager.GetAbsence(id);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// With forceUpdate, the cached absences are returned and refetched, and the fresh result
        /// expires five seconds after this call. Otherwise GetOrFetchObject returns the cached
        /// value without contacting the service and fetches only when nothing is cached. The
        /// observable is returned inside an already completed task.
        /// </summary>
        public new async Task<IObservable<IEnumerable<Absence>>> GetAbsences(string from, string to, bool forceUpdate)
        {
            if (forceUpdate)
            {
                return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyAbsences(from, to),
                    async () => await EsWsManager.GetAbsences(from, to),
                    offset => { return true; },
                    DateTime.Now.AddSeconds(5));
            }

            return BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyAbsences(from, to),
                async () => await EsWsManager.GetAbsences(from, to),
                GetCacheMaxValidationTime());
        }

        public new async Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            try
            {
                return await EsWsManager.GetAbsenceReasons();
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Caches the signed-in user's contact record per user, with the same forceUpdate and age
        /// rules as GetMessages.
        /// </summary>
        public IObservable<Contact> GetContact(bool forceUpdate = false)
        {
            IObservable<Contact> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContact(),
                    () => EsWsManager.GetContact(),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContact(),
                    () => EsWsManager.GetContact(),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// Offline, forceUpdate is dropped, so the cached image is used and a fetch only happens
        /// once the cache age limit is exceeded. The fetch downloads a 300 by 300 picture through
        /// GetContactImageAsync.
        /// </summary>
        public IObservable<byte[]> GetContactImage(bool forceUpdate = false)
        {
            if (!DataManagerCore.IsConnected())
                forceUpdate = false;

            IObservable<byte[]> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContactImage(),
                    () => GetContactImageAsync(forceUpdate, 300, 300),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContactImage(),
                    () => GetContactImageAsync(forceUpdate, 300, 300),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// The profile image is awaited from the web service before the cache is consulted. The
        /// later GetAndFetchLatest calls hand back that already fetched byte array as their fetch
        /// result, combined with the cached copy.
        /// </summary>
        public async Task<IObservable<byte[]>> GetProfileImage(bool forceUpdate = false)
        {
            var pic = await EsWsManager.GetProfileImage();
            try
            {
                if (!DataManagerCore.IsConnected())
                    forceUpdate = false;
                if (forceUpdate)
                {
                    return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyProfileImage(),
                        async () => { return pic; },
                        offset => { return true; },
                        GetCacheMaxValidationTime());
                }

                return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyProfileImage(),
                    async () => { return pic; },
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Caches each trainer's contact per user and trainer id, with the same forceUpdate and age
        /// rules.
        /// </summary>
        public IObservable<Contact> GetTrainer(string trainerId, bool forceUpdate = false)
        {
            IObservable<Contact> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyTrainer(trainerId),
                    () => EsWsManager.GetTrainer(trainerId),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyTrainer(trainerId),
                    () => EsWsManager.GetTrainer(trainerId),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// Caches each facility per user and facility id, with the same forceUpdate and age rules.
        /// </summary>
        public IObservable<Facility> GetFacility(string facilityId, bool forceUpdate = false)
        {
            IObservable<Facility> eventItems;
            if (forceUpdate)
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyFacility(facilityId),
                    () => EsWsManager.GetFacility(facilityId),
                    offset => { return true; },
                    GetCacheMaxValidationTime());
            }
            else
            {
                eventItems = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyFacility(facilityId),
                    () => EsWsManager.GetFacility(facilityId),
                    offset => { return DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds); },
                    GetCacheMaxValidationTime());
            }
            return eventItems;
        }

        /// <summary>
        /// Builds the current user's calendar key with ".*" for both range parts. As a regex it
        /// matches every cached calendar range of that user.
        /// </summary>
        public async Task ClearCacheCalendar()
        {
            await ClearCacheForKey(GetCacheKeyCalendarAppointments(".*", ".*"));
        }

        /// <summary>
        /// Treats key as a regular expression and invalidates every cache key in which it finds a
        /// match. The match is not anchored, so the pattern may hit anywhere in a key. For example,
        /// "cache_K_calendar_appointment_.*_.*" matches the key of any range stored for Eskey "K".
        /// </summary>
        public async Task ClearCacheForKey(string key)
        {
            var keys = await BlobCache.UserAccount.GetAllKeys().GetAwaiter();
            if (keys != null)
            {
                // Characters in the key that have regex meaning are interpreted as pattern syntax,
                // not as literal text.
                Regex regex = new Regex(key);
                var enumerateKeys = keys.Where(k => {
                    return regex.IsMatch(k);
                });
                // Invalidates only when at least one key matched.
                if (enumerateKeys != null && enumerateKeys.Count() > 0) {
                    await BlobCache.UserAccount.Invalidate(enumerateKeys).GetAwaiter();
                }
            }
        }

        /// <summary>
        /// Drops the current user's contact, message and both image entries, and every change-log
        /// and snapshot object. Calendar, absence, trainer, facility and other-image entries are
        /// not part of this list. The returned observables are not awaited.
        /// </summary>
        public void ClearCache()
        {
            BlobCache.UserAccount.Invalidate(GetCacheKeyContact());
            BlobCache.UserAccount.Invalidate(GetCacheKeyMessages());
            BlobCache.UserAccount.Invalidate(GetCacheKeyContactImage());
            BlobCache.UserAccount.Invalidate(GetCacheKeyProfileImage());

            // Removing the snapshots makes the next reconciliation run take its first-run path and
            // report all fetched items as new.
            BlobCache.UserAccount.InvalidateAllObjects<UserLogEntry>();
            BlobCache.UserAccount.InvalidateAllObjects<PersistMessageLogEntry>();
            BlobCache.UserAccount.InvalidateAllObjects<PersistAppointmentLogEntry>();
            // Vacuum compacts the cache after the invalidations have been issued.
            BlobCache.UserAccount.Vacuum();
        }

        /// <summary>
        /// Builds a Bearer authorization header for image downloads in GetBildAsync, throwing
        /// UnauthorizedAccessException when no token is available.
        /// </summary>
        private async Task<IDictionary<string, string>> GetBildReqAuthHeadersAsync()
        {
            string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
            if (String.IsNullOrEmpty(authToken))
                throw new UnauthorizedAccessException("Es ist kein Authentifizierungs-Token vorhanden!");

            return new Dictionary<string, string>
            {
                ["Authorization"] = string.Format("Bearer {0}", authToken)
            };
        }

        /// <summary>
        /// Returns the server URL with exactly one trailing slash followed by a {0} placeholder.
        /// For example, "base" becomes "base/{0}", and "base/" also becomes "base/{0}". It throws
        /// when no server URL is configured.
        /// </summary>
        private async Task<string> PrepareServerTmplURLAsync()
        {
            string urlTmpl = await this.GetServerUrlAsync().ConfigureAwait(false);
            if (String.IsNullOrEmpty(urlTmpl))
                throw new Exception("Die Server-URL ist nicht konfiguriert!");

            return string.Format("{0}{1}", urlTmpl, (urlTmpl.EndsWith("/") ? String.Empty : "/")) + "{0}";
        }

        /// <summary>
        /// Builds the optional size query. For example, 300 and 300 give
        /// "?Weite=300&amp;Hoehe=300", height 200 alone gives "?Hoehe=200", and two nulls give an
        /// empty string.
        /// </summary>
        private string PrepareImgWidthHeightParams(int? maxWidth, int? maxHeight)
        {
            StringBuilder paramsBuilder = new StringBuilder();

            if (maxWidth.HasValue)
                paramsBuilder.AppendFormat("Weite={0}", maxWidth);
            if (maxHeight.HasValue)
            {
                if (paramsBuilder.Length > 0)
                    paramsBuilder.Append("&");
                paramsBuilder.AppendFormat("Hoehe={0}", maxHeight);
            }

            if (paramsBuilder.Length > 0)
                return string.Format("?{0}", paramsBuilder);

            return string.Empty;
        }

        /// <summary>
        /// Returns the local path of an attachment, downloading it when there is no local copy or
        /// when a given checksum does not match the stored file. An empty string means no file is
        /// available: the download returned no bytes or an exception occurred.
        /// </summary>
        public async Task<string> DownloadAttachmentAsync(string messageId, MessageAttachment messageAttachment, CancellationToken cancellationToken)
        {
            string fullPath = String.Empty;
            try
            {
                // A file with the attachment's name already on disk is reused only after the
                // checks below.
                if (DependencyService.Get<Interfaces.IFileStorage>().CheckIfFileExists(messageAttachment.Name))
                {
                    // If the attachment has no checksum, the existing file is trusted as-is and no
                    // download happens.
                    if (!String.IsNullOrEmpty(messageAttachment.Checksum))
                    {
                        var downloadNecessary = false;

                        // Hashes the stored file with SHA-256 through the platform file storage,
                        // for comparison with the checksum supplied by the server.
                        HashAlgorithm hashAlgorithm = new SHA256Managed();
                        var checksum = DependencyService.Get<Interfaces.IFileStorage>().GetFileChecksum(messageAttachment.Name, hashAlgorithm);
                        if (!String.IsNullOrEmpty(checksum))
                        {
                            // The hash string must equal the server checksum exactly, using
                            // ordinal, case-sensitive Equals. A differing or empty hash triggers a
                            // fresh download.
                            if (checksum.Equals(messageAttachment.Checksum))
                            {
                                fullPath = DependencyService.Get<Interfaces.IFileStorage>().GetFullPath(messageAttachment.Name);
                            }
                            else
                            {
                                downloadNecessary = true;
                            }
                        }
                        else
                        {
                            downloadNecessary = true;
                        }
                            

                        // A download that returns null or zero bytes leaves fullPath empty, and
                        // the outdated file remains untouched.
                        if (downloadNecessary)
                        {
                            var data = await EsWsManager.GetMessageAttachment(messageId, messageAttachment.Key, cancellationToken);
                            if (data != null && data.Length > 0)
                            {
                                fullPath = await DependencyService.Get<Interfaces.IFileStorage>().SaveFile(data, messageAttachment.Name);
                            }
                        }                       
                    }
                    else
                    {
                        fullPath = DependencyService.Get<Interfaces.IFileStorage>().GetFullPath(messageAttachment.Name);
                    }
                }
                else
                {
                    // No local file: the attachment is downloaded and saved under its own name.
                    var data = await EsWsManager.GetMessageAttachment(messageId, messageAttachment.Key, cancellationToken);
                    if (data != null && data.Length > 0)
                    {
                        fullPath = await DependencyService.Get<Interfaces.IFileStorage>().SaveFile(data, messageAttachment.Name);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including cancellation through the token, yields an empty path
                // instead of an exception.
                fullPath = String.Empty;
            } finally
            {
                // On iOS with automatic cleanup enabled, files older than the configured number of
                // days are deleted after every call, whether it succeeded or failed.
                if (Device.RuntimePlatform == Device.iOS && Settings.AutomaticDataCleanup)
                    DependencyService.Get<Interfaces.IFileStorage>().DeleteOldFiles(Settings.AutomaticDataCleanupAfterDays);
            }

            return fullPath;
        }

        /// <summary>
        /// Fills WsSettingsComp's contact-picture path with the contact key and the size query,
        /// then places the result into the server template from PrepareServerTmplURLAsync.
        /// </summary>
        private async Task<string> GetUrlBildKontaktBildAsync(string kontaktESKEY, int? maxWidth, int? maxHeight)
        {
            string urlTmpl = await this.PrepareServerTmplURLAsync().ConfigureAwait(false);
            string urlPath = String.Format(WsSettingsComp.Instance.BildUrlKntBild, kontaktESKEY, this.PrepareImgWidthHeightParams(maxWidth, maxHeight));

            return string.Format(urlTmpl, urlPath);
        }

        /// <summary>
        /// Builds the profile-image URL the same way, without a size query.
        /// </summary>
        private async Task<string> GetUrlImageProfileImageAsync(string kontaktESKEY)
        {
            string urlTmpl = await this.PrepareServerTmplURLAsync().ConfigureAwait(false);
            string urlPath = String.Format(WsSettingsComp.Instance.ImageUrlProfileImage, kontaktESKEY);

            return string.Format(urlTmpl, urlPath);
        }

        /// <summary>
        /// Returns null when no user is signed in. Otherwise it downloads the user's contact
        /// picture at 300 by 300 through DownloadBildAsync.
        /// </summary>
        public async Task<byte[]> GetContactImageAsync(bool forceUpdate, int? maxWidth, int? maxHeight)
        {
            AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (null == authUser)
                return null;
            return await this.DownloadBildAsync(authUser, 300, 300).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null without a signed-in user; otherwise it downloads that user's profile image.
        /// </summary>
        public async Task<byte[]> GetProfileImageAsync(bool forceUpdate)
        {
            AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (null == authUser)
                return null;
            return await this.DownloadProfileImageAsync(authUser).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the contact picture of authUser with a bearer token. It returns null when
        /// offline, when no user is signed in, or when the response is not successful.
        /// </summary>
        public async Task<byte[]> DownloadBildAsync(AuthUser authUser, int? maxWidth, int? maxHeight)
        {
            // GetValueOrDefault turns null into 0, so a null size is rejected along with zero and
            // negative values.
            if (maxWidth.GetValueOrDefault() <= 0 || maxHeight.GetValueOrDefault() <= 0)
                throw new ArgumentException(String.Format("maxWidth ({0}) or maxHeight ({1}) cannot be negative", maxWidth.HasValue ? maxWidth.Value.ToString() : "null", maxHeight.HasValue ? maxHeight.Value.ToString() : "null"));

            // Offline, no request is made and null is returned.
            if (DataManagerCore.IsConnected())
            {
                try
                {
                    string url = await this.GetUrlBildKontaktBildAsync(authUser.KontaktEskey, maxWidth, maxHeight).ConfigureAwait(false);

                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    if (String.IsNullOrEmpty(authToken))
                        throw new System.UnauthorizedAccessException("Es ist kein Authentifizierungs-Token vorhanden!");

                    // Requires a signed-in user again just before sending the request.
                    if (null != await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) && authToken != null)
                    {
                        using (var client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);

                            // The first GET only checks the status code. On success,
                            // GetByteArrayAsync sends a second request to the same URL to read the
                            // bytes.
                            HttpResponseMessage response = await client.GetAsync(url);
                            if (response.IsSuccessStatusCode)
                            {
                                return await client.GetByteArrayAsync(url).ConfigureAwait(false);
                            }
                            return null;
                        }
                    }
                }
                catch (HttpRequestException exc)
                {
                    // Only HttpRequestException is caught and reported to App Center before null
                    // is returned. Other exceptions, such as the missing-token exception, reach
                    // the caller.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                }
            }
            return null;
        }

        /// <summary>
        /// Same flow as DownloadBildAsync, but for the profile-image URL built from the user's
        /// Eskey, with no size checks.
        /// </summary>
        public async Task<byte[]> DownloadProfileImageAsync(AuthUser authUser)
        {
            if (DataManagerCore.IsConnected())
            {
                try
                {
                    string url = await this.GetUrlImageProfileImageAsync(authUser.Eskey).ConfigureAwait(false);

                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    if (String.IsNullOrEmpty(authToken))
                        throw new System.UnauthorizedAccessException("Es ist kein Authentifizierungs-Token vorhanden!");

                    if (null != await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) && authToken != null)
                    {
                        using (var client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);

                            HttpResponseMessage response = await client.GetAsync(url);
                            if (response.IsSuccessStatusCode)
                            {
                                return await client.GetByteArrayAsync(url).ConfigureAwait(false);
                            }
                            return null;
                        }
                    }
                }
                catch (HttpRequestException exc)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches another contact's profile image through the web service. Any exception is
        /// reported to App Center and turned into null.
        /// </summary>
        public async Task<byte[]> GetContactProfileImageAsync(Guid? id)
        {
            try
            {
                return await EsWsManager.GetContactProfileImage(id);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Downloads another contact's picture through Akavache DownloadUrl under a per-user key.
        /// Offline it sends no auth header and does not force a refresh, so a cached copy can still
        /// be served.
        /// </summary>
        public async Task<byte[]> GetBildAsync(bool forceUpdate, string id, int? maxWidth, int? maxHeight)
        {
            if (maxWidth.GetValueOrDefault() <= 0 || maxHeight.GetValueOrDefault() <= 0)
                throw new ArgumentException(String.Format("maxWidth ({0}) or maxHeight ({1}) cannot be negative", maxWidth.HasValue ? maxWidth.Value.ToString() : "null", maxHeight.HasValue ? maxHeight.Value.ToString() : "null"));

            // headers stays null when offline, in which case DownloadUrl makes its request without
            // an authorization header.
            IDictionary<string, string> headers = null;
            if (DataManagerCore.IsConnected())
                headers = await this.GetBildReqAuthHeadersAsync().ConfigureAwait(false);
            else
                forceUpdate = false;

            var key = GetCacheKeyOtherImage(id);
            string url = await this.GetUrlBildKontaktBildAsync(id, maxWidth, maxHeight).ConfigureAwait(false);

            try
            {
                // A forced download is stored with no absolute expiration. A normal call uses the
                // picture validity period from GetMaxPicValidation.
                if (forceUpdate)
                {
                    return await BlobCache.UserAccount.DownloadUrl(key, url, headers, forceUpdate, null);
                }

                return await BlobCache.UserAccount.DownloadUrl(key, url, headers, forceUpdate,
                    EducationCore.DataControllerCore.DataManagerCore.GetMaxPicValidation());
            }
            catch (WebException webExc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(webExc);

                // Connection and DNS failures return null and leave any cached picture in place.
                if (WebExceptionStatus.ConnectFailure == webExc.Status || WebExceptionStatus.NameResolutionFailure == webExc.Status)
                    return null;

                // A 404 from the server removes the cached picture, so a picture deleted on the
                // server is not shown from the cache again.
                var notFoundResponse = webExc.Response as HttpWebResponse;
                if (notFoundResponse != null && notFoundResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    await BlobCache.UserAccount.Invalidate(key);
                    return null;
                }

                // Any other web failure is rethrown after it has been reported.
                throw;
            }
        }

        /// <summary>
        /// Uploads a new profile image for the signed-in user and returns the service result, or
        /// false when nobody is signed in. The image is written to the contact-image cache first,
        /// so the local picture changes even if the upload later fails.
        /// </summary>
        public async Task<bool> SendProfileImageAsync(bool forceUpdate, byte[] imageData)
        {
            try
            {
                AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
                if (null != authUser)
                {
                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    // WriteProfileImageToCache is async void and is not awaited, so the upload
                    // starts while the cache write may still be running.
                    WriteProfileImageToCache(authUser.Eskey, imageData);
                    string urlTmpl = await this.GetServerUrlAsync().ConfigureAwait(false);
                    return await EsWsManager.SendProfileImageAsync(urlTmpl, imageData, authToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Deletes the profile image on the server. The cached contact image is removed only when
        /// the server reports success; with no signed-in user the method returns false.
        /// </summary>
        public async Task<bool> DeleteProfileImageAsync()
        {
            try
            {
                AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
                if (null != authUser)
                {
                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    string urlTmpl = await this.GetServerUrlAsync().ConfigureAwait(false);
                    bool result = await EsWsManager.DeleteProfileImageAsync(urlTmpl, authToken).ConfigureAwait(false);
                    if (result)
                        await BlobCache.UserAccount.Invalidate(GetCacheKeyContactImage());
                    return result;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Stores imageData under the current user's contact-image key, with the picture validity
        /// period as expiration, whatever id is passed. Being async void, it reports failures to
        /// App Center instead of raising them to the caller.
        /// </summary>
        public async void WriteProfileImageToCache(string id, byte[] imageData)
        {
            try
            {
                var key = GetCacheKeyContactImage();
                await
                    BlobCache.UserAccount.Insert(key, imageData,
                        EducationCore.DataControllerCore.DataManagerCore.GetMaxPicValidation());
            }
            catch (Exception exc)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Sends a password change for the signed-in user with a fresh auth token; it returns false
        /// when nobody is signed in.
        /// </summary>
        public async Task<bool> SendPasswordChangeAsync(string pwOld, string pwNew)
        {
            try
            {
                AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
                if (null != authUser)
                {
                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    string urlTmpl = await this.GetServerUrlAsync().ConfigureAwait(false);
                    return await EsWsManager.SendPasswordChangeAsync(urlTmpl, pwOld, pwNew, authToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Sends an e-mail change for the signed-in user; it returns false when nobody is signed
        /// in.
        /// </summary>
        public async Task<bool> SendMailChangeAsync(string pw, string mail)
        {
            try
            {
                AuthUser authUser = await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
                if (null != authUser)
                {
                    string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                    string urlTmpl = await this.GetServerUrlAsync().ConfigureAwait(false);
                    return await EsWsManager.SendMailChangeAsync(urlTmpl, pw, mail, authToken).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Requests a password reset against the given server URL. No sign-in or token is used, so
        /// it can run before login.
        /// </summary>
        public async Task<bool> SendPasswordResetAsync(string user, string mail, string serverUrl)
        {
            try
            {
                return await EsWsManager.SendPasswordResetAsync(serverUrl, user, mail).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Any failure, including a missing token or an unconfigured server, means the profile
        /// image is reported as not changeable.
        /// </summary>
        public async Task<bool> GetProfileImageChangeableAsync()
        {
            try
            {
                string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                string serverUrl = GetServerUrlSync();
                return await EsWsManager.GetProfileImageChangeableAsync(serverUrl, authToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server for the push behavior value and returns 2 when the request fails for any
        /// reason.
        /// </summary>
        public async Task<int> GetPushBehaviorAsync()
        {
            try
            {
                string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                string serverUrl = GetServerUrlSync();
                return await EsWsManager.GetPushBehaviorAsync(serverUrl, authToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return 2;
            }
        }

        /// <summary>
        /// Sends a test push for the given app and user ids. On any failure it returns the fixed
        /// code string "E2100" instead of the server's reply.
        /// </summary>
        public async Task<string> SendTestPush(string appId, string userId)
        {
            try
            {
                string authToken = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                string serverUrl = GetServerUrlSync();
                return await EsWsManager.SendTestPush(appId, userId, authToken, serverUrl).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return "E2100";
            }
        }

        /// <summary>
        /// Checks a server URL without authentication; any failure yields false.
        /// </summary>
        public async Task<bool> GetUsedServiceAsync(string serverUrl)
        {
            try
            {
                return await EsWsManager.GetUsedServiceAsync(serverUrl).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
