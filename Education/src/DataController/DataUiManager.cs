/*
 * Acts as one shared layer between the pages and DataManagerComp: load methods subscribe to
 * observables from it, keep the latest results in properties or in date-keyed caches, and
 * broadcast them through Xamarin.Forms MessagingCenter using the string keys below. A data message
 * has IsComplete false, and a final message with IsComplete true follows when the sequence ends or
 * fails. Calendar and absence loads store each received batch under the start string of their
 * range, which the lookup methods later read under a lock. One-shot calls pass a task result
 * through and turn any exception into null, false or a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Education.VOs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Education.DataController
{
    /// <summary>
    /// Holds per-user state that every caller shares through Instance: the contact, both images,
    /// messages, the option flags, and the appointment and absence caches. ClearData returns all of
    /// it to its starting values.
    /// </summary>
    public class DataUiManager
    {
        /// <summary>
        /// The ?? assignment creates the object on first read, and later reads return that same
        /// object, so every page works on the same caches and properties.
        /// </summary>
        public static DataUiManager Instance => _instance ?? (_instance = new DataUiManager());

        //public details
        public const string MessageChanged = "MessageChanged";
        /// <summary>
        /// These constants, MessageChanged above included, are MessagingCenter message names. A
        /// subscriber must listen for the same string with DataUiManager as the sender type, or it
        /// receives nothing; the payload is DataReceivedEventArgs.
        /// </summary>
        public const string ContactChanged = "ContactChanged";
        /// <summary>
        /// Sent by LoadContactImage. A failure sends IsComplete false with null data, and
        /// completion sends IsComplete true carrying the last stored Image.
        /// </summary>
        public const string ContactImageChanged = "ContactImageChanged";
        /// <summary>
        /// Sent by LoadProfileImage with the same pattern as ContactImageChanged: failure sends
        /// IsComplete false and no data, and completion carries the last ProfileImage.
        /// </summary>
        public const string ProfileImageChanged = "ProfileImageChanged";
        /// <summary>
        /// Sent by LoadCalendarAppointments. Data holds the whole received batch after null entries
        /// are dropped and colors are set.
        /// </summary>
        public const string CalendarAppointmentsChanged = "CalendarAppointmentsChanged";
        /// <summary>
        /// Sent by LoadAbsences. Its data message is sent from a thread-pool task, not from the
        /// observable's own thread.
        /// </summary>
        public const string AbsencesChanged = "AbsencesChanged";
        /// <summary>
        /// Sent next to the message, calendar and absence messages. From LoadMessages it always has
        /// default property values; from the calendar and absence loads it carries IsComplete.
        /// </summary>
        public const string UpdatesChanged = "UpdatesChanged";
        public const string DetailEventChanged = "DetailEventChanged";
        public const string CalendarAppointmentsDetailEventChanged = "CalendarAppointmentsDetailEventChanged";
        public const string NextOperationChanged = "NextOperationChanged";
        public const string NextEventChanged = "NextEventChanged";
        public const string NextVacationChanged = "NextVacationChanged";
        /// <summary>
        /// Sent by LoadFacility only when a non-null facility arrives, and again with IsComplete
        /// true at the end or on error.
        /// </summary>
        public const string FacilityChanged = "FacilityChanged";
        /// <summary>
        /// Sent by LoadTrainer in the same way as FacilityChanged, with the received Contact as
        /// Data.
        /// </summary>
        public const string TrainerChanged = "TrainerChanged";
        public const string NewNotification = "NewNotification";
        /// <summary> single instance</summary>
        private static DataUiManager _instance;
        /// <summary> dictionary for containing appointments segregated by date </summary>
        private Dictionary<string, IEnumerable<AppointmentBase>> _calendarAppointmentsDictionary;
        /// <summary> list for containing flattened appointments </summary>
        private List<AppointmentBase> _calendarAppointmentsList;
        /// <summary> dictionary for containing absences segregated by date </summary>
        private Dictionary<string, IEnumerable<Absence>> _absencesDictionary;
        /// <summary> list for containing flattened absences </summary>
        private List<Absence> _absencesList;

        /// <summary>
        /// Details of the next event
        /// </summary>
        public AppointmentBase NextEvent { get; set; }

        /// <summary>
        /// Details of the next operation
        /// </summary>
        public AppointmentBase NextOperation { get; set; }

        /// <summary>
        /// the message count
        /// </summary>
        public string MessageCount { get; set; }

        /// <summary>
        /// the messages
        /// </summary>
        public IEnumerable<Message> Messages { get; set; }

        /// <summary>
        /// The detail event of an appointment
        /// </summary>
        public Event AppointmentDetailEvent { get; private set; }

        /// <summary>
        /// The Contact Data
        /// </summary>
        public Contact Contact { get; private set; }

        /// <summary>
        /// Push Behavior Statusflag
        /// </summary>
        public bool PushBehavior { get; private set; }

        /// <summary>
        /// Contact Image
        /// </summary>
        public byte[] Image { get; private set; }

        /// <summary>
        /// Profile Image
        /// </summary>
        public byte[] ProfileImage { get; private set; }

        /// <summary>
        /// Freigabeoption
        /// </summary>
        public bool CreateAbsencesOption { get; private set; }

        /// <summary>
        /// Freigabeoption
        /// </summary>
        public bool ConfirmParticipationOption { get; private set; }

        /// <summary>
        /// Freigabeoption
        /// </summary>
        public bool ShowUserCodeOption { get; private set; }

        /// <summary>
        /// determines all appointments of the specified date from the calculated dictionary list
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public IEnumerable<AppointmentBase> CalendarAppointments(DateTime date)
        {
            // Any exception inside the lock is tracked and then falls through to the code after
            // the catch. That code replaces the cache with an empty one, so one failed read
            // empties all cached days until the next load.
            try
            {
                // Locks the same dictionary instance that LoadCalendarAppointments locks while
                // writing, so a read and a write on that instance do not overlap.
                lock (_calendarAppointmentsDictionary)
                {
                    // The time is cut to midnight before formatting, so the key matches only a
                    // batch whose range start string was midnight of that day. A date at 14:30
                    // looks up that day's key ending in T00:00:00.
                    var key = date.Date.ToString("yyyy-MM-ddTHH:mm:ss");
                    if (!_calendarAppointmentsDictionary.TryGetValue(key, out var appointments))
                    {
                        // A day with no stored batch returns null rather than an empty list, so
                        // callers must check for null.
                        return null;
                    }

                    // Copies the cached sequence into a new list so the removals below change only
                    // the returned list, not the cache.
                    var list = appointments.ToList();
                    var toRemove = new List<AppointmentBase>();
                    foreach (var item in list)
                    {
                        // Drops timed appointments that ended at least one minute before date.
                        // With date at 10:00, an item ending at 09:59 gives 10:00 <= 10:00 and is
                        // dropped, while one ending at 09:59:30 gives 10:00:30 and stays. All-day
                        // items, and items whose From equals To, always stay.
                        if (item.To.AddMinutes(1) <= date && !item.IsAllDay && item.To != item.From)
                        {
                            toRemove.Add(item);
                        }
                    }

                    // Removal runs in a second pass because a List cannot be changed while a
                    // foreach is running over it.
                    foreach (var item in toRemove)
                    {
                        list.Remove(item);
                    }

                    return list;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Reached only after an exception. The lookup result is discarded, and a fresh empty
            // dictionary replaces the calendar cache.
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            return null;
        }

        /// <summary>
        /// determines all absences of the specified date from the calculated dictionary list
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public IEnumerable<Absence> Absences(DateTime date)
        {
            try
            {
                // Takes the same lock that LoadAbsences takes while it writes into this
                // dictionary.
                lock (_absencesDictionary)
                {
                    // Unlike CalendarAppointments, the full date and time are formatted here, so
                    // date must equal a loaded range start to the second. A missing key leaves
                    // appointment null, and null is returned. No filtering by end time happens for
                    // absences.
                    _absencesDictionary.TryGetValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), out var appointment);
                    return appointment;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Reached only after an exception. The absence cache is replaced by an empty
            // dictionary.
            _absencesDictionary = new Dictionary<string, IEnumerable<Absence>>();
            return null;
        }

        /// <summary>
        /// singleton initializer
        /// </summary>
        private DataUiManager()
        {
            // All four collections start empty and non-null because the lookup methods lock on the
            // dictionaries and the loads write into the lists. ClearData recreates them the same
            // way.
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            _calendarAppointmentsList = new List<AppointmentBase>();
            _absencesDictionary = new Dictionary<string, IEnumerable<Absence>>();
            _absencesList = new List<Absence>();
        }

        /// <summary>
        /// get list of all stored user login entries
        /// default is last 50 entries, could be increasing this count
        /// </summary>
        /// <returns></returns>
        public async Task<List<UserLogEntry>> GetUserLogEntries()
        {
            // Reads every UserLogEntry from the per-user Akavache cache and sorts them newest
            // first by Created.
            var list = (await BlobCache.UserAccount.GetAllObjects<UserLogEntry>())
                .OrderByDescending(x => x.Created).ToList();
            // Keeps at most the 50 newest entries, so 30 stored entries come back as 30 and 80
            // come back as 50. An empty cache yields a new empty list, never null.
            if (list.Count > 0) return list.Take(50).ToList();

            return new List<UserLogEntry>();
        }
        
        /// <summary>
        /// load message for event
        /// </summary>
        /// <param name="forceUpdate"></param>
        /// <param name="isPushRequest">if datasource is push or timer request</param>
        /// <returns></returns>
        public async Task<bool> LoadMessages(bool forceUpdate = false, bool isPushRequest = false)
        {
            // GetMessages can return null. In that case nothing is subscribed or sent, and the
            // method still returns true.
            var obs = DataManagerComp.Instance.GetMessages(forceUpdate);
            if (obs != null)
            {
                // The onNext handler stores and broadcasts each batch. The onError and onCompleted
                // handlers both send the closing IsComplete message.
                obs.Subscribe(data =>
                    {
                        if (data != null)
                        {
                            var cancellationTokenSource = new CancellationTokenSource();
                            // Persisting the message log runs on the thread pool and is not
                            // awaited, so the UI updates below do not wait for it. Its exceptions
                            // are only tracked.
                            Task.Run(async () =>
                            {
                                try
                                {
                                    await DataManagerComp.Instance.CheckPersistMessageLog(data, isPushRequest)
                                        .ConfigureAwait(false);
                                }
                                catch (OperationCanceledException ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }, cancellationTokenSource.Token);

                            // MessageCount holds the number of messages with IsRead false, as
                            // text; three unread out of ten gives "3".
                            MessageCount = data.Count(e => !e.IsRead).ToString() ?? "";
                            // OrderByDescending is deferred. Messages and the sent Data therefore
                            // hold a query that sorts again, newest ChangeDate first, each time it
                            // is enumerated.
                            var list =
                                data.OrderByDescending(m =>
                                    m.ChangeDate);
                            Messages = list;
                            // IsComplete false marks this as a data message. UpdatesChanged
                            // follows with default arguments so general listeners refresh too.
                            MessagingCenter.Send(this, MessageChanged,
                                new DataReceivedEventArgs {IsComplete = false, Data = list});
                            MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                        }
                        else
                        {
                            // A null batch clears Messages but sends no message and leaves
                            // MessageCount as it was.
                            Messages = null;
                        }
                    }, (e) =>
                    {
                        // The error handler sends exactly the same closing messages as completion,
                        // so listeners cannot tell the two apart.
                        MessagingCenter.Send(this, MessageChanged,
                            new DataReceivedEventArgs {IsComplete = true});
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, MessageChanged,
                            new DataReceivedEventArgs {IsComplete = true});
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                    });
                // Awaiting the observable subscribes again and resumes when it ends, so the method
                // returns after the closing messages. No try surrounds this line, so an error from
                // the sequence, or a sequence with no elements, is thrown to the caller here.
                await obs;
            }

            return true;
        }

        /// <summary>
        /// Loads calendar appointment asynchronously
        /// </summary>
        /// <param name="start">Start date</param>
        /// <param name="end">End date</param>
        /// <param name="forceUpdate">(Optional)True to forcefully update the calendar else false</param>
        /// <param name="isPushRequest">if datasource is push or timer request</param>
        /// <returns>Boolean AsyncTask</returns>
        public async Task<bool> LoadCalendarAppointmentsAsync(DateTime start, DateTime end, bool forceUpdate,
            bool isPushRequest = false)
        {
            // The fixed format turns a midnight start into a string ending in T00:00:00. That same
            // string becomes the cache key, so a start at midnight is what lets
            // CalendarAppointments(date) find the batch later.
            return await LoadCalendarAppointments(start.ToString("yyyy-MM-ddTHH:mm:ss"),
                end.ToString("yyyy-MM-ddTHH:mm:ss"), forceUpdate, isPushRequest);
        }

        /// <summary>
        /// Loads event details asynchronously
        /// </summary>
        /// <param name="id">Event Id</param>
        /// <returns>The event details</returns>
        public async Task<Event> LoadEventAsync(Guid? id)
        {
            try
            {
                // Any exception is swallowed and null is returned, so null stands for a missing
                // event or for a failed request alike.
                return await DataManagerComp.Instance.GetEvent(id);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Confirms appointment asynchronously
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <returns>True if participation is confirmed else false</returns>
        public async Task<CheckResult> ConfirmParticipation(Guid eventId)
        {
            try
            {
                // Returns the CheckResult from DataManagerComp. Any exception yields null, which
                // callers must handle apart from a returned result.
                return await DataManagerComp.Instance.ConfirmParticipation(eventId);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads operation details asynchronously
        /// </summary>
        /// <param name="id">Operation Id</param>
        /// <returns>The operation details</returns>
        public async Task<Operation> LoadOperationAsync(Guid? id)
        {
            try
            {
                // Same pattern as LoadEventAsync: failures are swallowed and show up only as null.
                return await DataManagerComp.Instance.GetOperation(id);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads practical training unit asynchronously
        /// </summary>
        /// <param name="id">Unit Id </param>
        /// <returns>The practical training unit</returns>
        public async Task<PracticalTrainingUnit> LoadPracticalTrainingUnitAsync(Guid? id)
        {
            try
            {
                // Same pattern as LoadEventAsync: the unit comes back as is, or null on any
                // exception.
                return await DataManagerComp.Instance.GetPracticalTrainingUnit(id);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads Absence asynchronously
        /// </summary>
        /// <param name="id">Absence Id</param>
        /// <returns>The Absence</returns>
        public async Task<Absence> LoadAbsenceAsync(Guid? id)
        {
            try
            {
                // Fetches a single absence by id directly from DataManagerComp, bypassing the
                // absence cache. Any exception yields null.
                return await DataManagerComp.Instance.GetAbsence(id);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads calendar appointment asynchronously
        /// </summary>
        /// <param name="from">Start date</param>
        /// <param name="to">End date</param>
        /// <param name="forceUpdate">(Optional)True to forcefully update the calendar else false</param>
        /// <param name="isPushRequest">if datasource is push or timer request</param>
        /// <returns>Boolean AsyncTask</returns>
        public async Task<bool> LoadCalendarAppointments(
            string from, string to, bool forceUpdate = false, bool isPushRequest = false)
        {
            // The observable may be null. Then nothing is cached or sent, and true is returned.
            var obs = DataManagerComp.Instance.GetCalendarAppointments(from, to, forceUpdate);
            if (obs != null)
            {
                try
                {
                    obs.Subscribe(data =>
                            {
                                if (data != null)
                                {
                                    // A null entry in the server's list is dropped before the log,
                                    // the list and the dictionary see it.
                                    data = data.Where(item => item != null).ToList();
                                    var cancellationTokenSource = new CancellationTokenSource();
                                    // The appointment log is checked with the range strings on the
                                    // thread pool and is not awaited. It sees the same null-free
                                    // list that the cache receives.
                                    Task.Run(async () =>
                                    {
                                        try
                                        {
                                            await DataManagerComp.Instance.CheckPersistAppointmentLog(data, from,
                                                to, isPushRequest);
                                        }
                                        catch (OperationCanceledException ex)
                                        {
                                            Crashes.TrackError(ex);
                                        }
                                        catch (Exception ex)
                                        {
                                            Crashes.TrackError(ex);
                                        }
                                    }, cancellationTokenSource.Token);

                                    try
                                    {
                                        // CalendarAppointments(date) reads under the same lock.
                                        lock (_calendarAppointmentsDictionary)
                                        {
                                            // A null list skips the whole cache update. The
                                            // constructor and ClearData both set a list, so this
                                            // step normally runs.
                                            if (_calendarAppointmentsList != null)
                                            {
                                                foreach (var item in data)
                                                {
                                                    if (item != null)
                                                    {
                                                        // Looks for an earlier cached copy with the same
                                                        // Key. If one exists it is swapped for the new
                                                        // object, which moves the entry to the end of the
                                                        // list; items with a new Key are added after the
                                                        // loop.
                                                        var index = _calendarAppointmentsList.Where(t => t.Key == item.Key)
                                                            .FirstOrDefault();
                                                        if (index != null)
                                                        {
                                                            _calendarAppointmentsList.Remove(index);
                                                            _calendarAppointmentsList.Add(item);
                                                        }
                                                        // Color is set twice for each item. It is first set
                                                        // to CategoryColor, and then events are made
                                                        // transparent, so only appointments that are not
                                                        // events keep their category color.
                                                        item.Color = item.CategoryColor;
                                                    }
                                                    if (item.Type != AppointmentType.Event)
                                                    {
                                                        item.Color = item.CategoryColor;
                                                    }
                                                    else
                                                    {
                                                        item.Color = Color.Transparent;
                                                    }
                                                }
                                                // The whole batch is stored under the range start
                                                // only. A range covering seven days is found by
                                                // CalendarAppointments only for its first day, and a
                                                // later load with the same start overwrites it.
                                                _calendarAppointmentsDictionary[from] = data;
                                                // Except uses default equality and returns distinct
                                                // items. Objects already put in by the swap step are
                                                // not added twice, and duplicates within data
                                                // collapse to one.
                                                _calendarAppointmentsList.AddRange(data
                                                    .Except(_calendarAppointmentsList).ToList());
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        Crashes.TrackError(exception);
                                    }

                                    // Sent outside the lock, and only for a non-null batch. Data
                                    // carries the full batch with its updated colors.
                                    MessagingCenter.Send(this, CalendarAppointmentsChanged,
                                        new DataReceivedEventArgs {IsComplete = false, Data = data});
                                    MessagingCenter.Send(this, UpdatesChanged,
                                        new DataReceivedEventArgs { IsComplete = false });
                                    
                                }
                            }, exception =>
                            {
                                // An error closes with the same IsComplete messages as completion.
                                MessagingCenter.Send(this, CalendarAppointmentsChanged,
                                    new DataReceivedEventArgs { IsComplete = true });
                                MessagingCenter.Send(this, UpdatesChanged,
                                    new DataReceivedEventArgs { IsComplete = true });
                            },
                            () =>
                            {
                                MessagingCenter.Send(this, CalendarAppointmentsChanged,
                                    new DataReceivedEventArgs { IsComplete = true });
                                MessagingCenter.Send(this, UpdatesChanged,
                                    new DataReceivedEventArgs { IsComplete = true });
                            });
                    // Awaiting subscribes again and waits for the sequence to end. Any exception
                    // here, including one for an empty sequence, is tracked instead of thrown, so
                    // the method always returns true.
                    await obs;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads Absences Asynchronously.
        /// </summary>
        /// <param name="start">Start date</param>
        /// <param name="end">End date</param>
        /// <param name="forceUpdate">(Optional)True to forcefully update the calendar else false</param>
        /// <param name="isPushRequest">if datasource is push or timer request</param>
        /// <returns>Bool AsyncTask</returns>
        public async Task<bool> LoadAbsencesAsync(DateTime start, DateTime end, bool forceUpdate,
            bool isPushRequest = false)
        {
            // Uses the same format as LoadCalendarAppointmentsAsync. Absences(date) later needs
            // this exact start timestamp, not just the same day.
            return await LoadAbsences(start.ToString("yyyy-MM-ddTHH:mm:ss"), end.ToString("yyyy-MM-ddTHH:mm:ss"),
                forceUpdate, isPushRequest);
        }

        /// <summary>
        /// Loads Absences Asynchronously.
        /// </summary>
        /// <param name="from">Start date</param>
        /// <param name="to">End date</param>
        /// <param name="forceUpdate">True to forcefully update the calendar else false</param>
        /// <param name="isPushRequest">if datasource is push or timer request</param>
        /// <returns>Bool AsyncTask</returns>
        public async Task<bool> LoadAbsences(
            string from, string to, bool forceUpdate, bool isPushRequest = false)
        {
            // The awaited call hands back the observable. A null result skips everything and
            // returns true.
            var obs = await DataManagerComp.Instance.GetAbsences(from, to, forceUpdate);
            if (obs != null)
            {
                obs.Subscribe(data =>
                            {
                                if (data != null)
                                {
                                    var cancellationTokenSource = new CancellationTokenSource();
                                    // The whole onNext body runs on the thread pool. The cache
                                    // update and the AbsencesChanged data message therefore happen
                                    // off the observable's thread and can arrive after the
                                    // IsComplete message sent on completion.
                                    Task.Run(async () =>
                                    {
                                        // The log check is started in its own task and not
                                        // awaited. The awaited GetCalendarAppointments supplies
                                        // the last calendar batch for the same range and
                                        // forceUpdate.
                                        try
                                        {
                                            // The log gets the whole calendar of the range, so the
                                            // other appointments in it are not taken as deleted.
                                            _ = Task.Run(async () => await DataManagerComp.Instance.CheckPersistAppointmentLog(
                                                await DataManagerComp.Instance.GetCalendarAppointments(from, to, forceUpdate), from,
                                                to, isPushRequest));
                                        }
                                        catch (OperationCanceledException ex)
                                        {
                                            Crashes.TrackError(ex);
                                        }
                                        catch (Exception ex)
                                        {
                                            Crashes.TrackError(ex);
                                        }
                                        
                                        try
                                        {
                                            // Absences(date) reads under the same lock.
                                            lock (_absencesDictionary)
                                            {
                                                // Stored under the range start string, overwriting
                                                // any earlier batch with the same start.
                                                _absencesDictionary[from] = data;
                                                foreach (var item in data)
                                                {
                                                    if (item != null)
                                                    {
                                                        // Same swap-by-Key step as the calendar load: a
                                                        // cached absence with a matching Key is removed and
                                                        // the new object is appended.
                                                        var index = _absencesList.Where(t => t.Key == item.Key)
                                                            .FirstOrDefault();
                                                        if (index != null)
                                                        {
                                                            _absencesList.Remove(index);
                                                            _absencesList.Add(item);
                                                        }
                                                    }
                                                }
                                                // Except returns distinct items not already in the
                                                // list by default equality, so swapped items are not
                                                // appended a second time.
                                                _absencesList.AddRange(data.Except(_absencesList).ToList());
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            Crashes.TrackError(exception);
                                        }

                                        // Because this runs inside Task.Run, subscribers that
                                        // update views must switch to the main thread themselves.
                                        MessagingCenter.Send(this, AbsencesChanged,
                                            new DataReceivedEventArgs {IsComplete = false, Data = data});
                                        MessagingCenter.Send(this, UpdatesChanged,
                                            new DataReceivedEventArgs {IsComplete = false });
                                    }, cancellationTokenSource.Token);
                                }
                            }, exception =>
                            {
                                // Error and completion both send IsComplete true from the
                                // observable's thread, without waiting for the background task
                                // above.
                                MessagingCenter.Send(this, AbsencesChanged,
                                    new DataReceivedEventArgs {IsComplete = true});
                                MessagingCenter.Send(this, UpdatesChanged,
                                    new DataReceivedEventArgs {IsComplete = true});
                            },
                            () =>
                            {
                                MessagingCenter.Send(this, AbsencesChanged,
                                    new DataReceivedEventArgs {IsComplete = true});
                                MessagingCenter.Send(this, UpdatesChanged,
                                    new DataReceivedEventArgs {IsComplete = true});
                            });
                // No try surrounds this await. An error from the sequence, or a sequence with no
                // elements, reaches the caller as an exception.
                await obs;
            }

            return true;
        }

        /// <summary>
        /// Create Absence Asynchronously
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>Created Absence</returns>
        public async Task<bool> CreateAbsence(Dictionary<string, string> parameters)
        {
            try
            {
                // ConfigureAwait(false) lets the result continue on any thread. Any exception
                // yields false, the same as a refused request.
                return await DataManagerComp.Instance.CreateAbsenceAsync(parameters).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// determines the Abences period asynchronously
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetAbsencesPeriod()
        {
            try
            {
                // 0 is returned on any exception, so callers cannot tell a failed request from a
                // period of 0.
                return await DataManagerComp.Instance.GetAbsencesPeriod();
            }
            catch (Exception e)
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Gets Absences Reasons Asynchronously
        /// </summary>
        public async Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            try
            {
                // Reasons come back as is, or null on any exception.
                return await DataManagerComp.Instance.GetAbsenceReasons();
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads trainer with the corresponding contact trainer Id.
        /// </summary>
        /// <param name="trainerId">Trainer Id</param>
        /// <param name="forceUpdate">True to forcefully update the trainer else false</param>
        /// <returns>Boolean Value</returns>
        public bool LoadTrainer(string trainerId, bool forceUpdate = false)
        {
            // The observable is subscribed but not awaited, so true is returned at once. The
            // trainer arrives later, only through TrainerChanged.
            var obs = DataManagerComp.Instance.GetTrainer(trainerId, forceUpdate);

            if (obs != null)
                obs.Subscribe(OnObsTrainerReceived,
                    e =>
                    {
                        // Error and completion both send IsComplete true with no data.
                        MessagingCenter.Send(this, TrainerChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, TrainerChanged, new DataReceivedEventArgs { IsComplete = true });
                    });
            return true;
        }

        /// <summary>
        /// Handles observable when trainer is received on observed contact.
        /// </summary>
        /// <param name="daten">Contact</param>
        protected void OnObsTrainerReceived(Contact daten)
        {
            // A null contact sends nothing, so listeners only hear from onError or onCompleted.
            if (daten != null)
                MessagingCenter.Send(this, TrainerChanged, new DataReceivedEventArgs { IsComplete = false, Data = daten });
        }

        #region Synchronous Facility and Trainer
        /// <summary>
        /// Loads facility asynchronously.
        /// </summary>
        /// <param name="facilityId">Facility Id</param>
        /// <param name="forceUpdate">Force update if true</param>
        /// <returns>FacilityAsyncTask</returns>
        public bool LoadFacility(string facilityId, bool forceUpdate = false)
        {
            // Like LoadTrainer, this is not awaited and always returns true. Results come only
            // through FacilityChanged.
            var obs = DataManagerComp.Instance.GetFacility(facilityId, forceUpdate);

            if (obs != null)
                obs.Subscribe(OnObsFacilityReceived,
                    e =>
                    {
                        // Error and completion both close with IsComplete true and no data.
                        MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = true });
                    });
            return true;
        }

        /// <summary>
        /// Facility  received Handler.
        /// </summary>
        /// <param name="daten">Facility</param>
        protected void OnObsFacilityReceived(Facility daten)
        {
            // A null facility is not broadcast.
            if (daten != null)
            {
                MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = false, Data = daten });
            }
        }

        #endregion

        /// <summary>
        /// Loads Contact Asynchronously.
        /// </summary>
        /// <param name="forceUpdate">True to forcefully update the trainer else false</param>
        /// <returns>Bool AsyncTask</returns>
        public bool LoadContact(bool forceUpdate = false)
        {
            // Not awaited, so Contact is set only when data arrives, after this method has
            // returned true.
            var obs = DataManagerComp.Instance.GetContact(forceUpdate);
            if (obs != null)
                obs.Subscribe(data =>
                        {
                            // Unlike the trainer and facility loads, a null value is still
                            // broadcast and also clears Contact, so listeners see the removal.
                            if (data != null)
                            {
                                Contact = data;
                                MessagingCenter.Send(this, ContactChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = data});
                            }
                            else
                            {
                                Contact = null;
                                MessagingCenter.Send(this, ContactChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = null});
                            }
                        },
                        e =>
                        {
                            // Error and completion both send IsComplete true without data. Contact
                            // keeps its last value.
                            MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs {IsComplete = true});
                        },
                        () =>
                        {
                            MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs {IsComplete = true});
                        });
            return true;
        }

        /// <summary>
        /// LoadConfirmParticipationOptionAsync
        /// </summary>
        /// <param name="forceUpdate"></param>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task LoadConfirmParticipationOptionAsync(bool forceUpdate = false)
        {
            try
            {
                // Any exception sets the flag to false, so a failed lookup reads the same as a
                // disabled option.
                ConfirmParticipationOption = await GetConfirmParticipationOption();
            }
            catch (Exception e)
            {
                ConfirmParticipationOption = false;
            }
        }

        /// <summary>
        /// GetConfirmParticipationOption
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> GetConfirmParticipationOption()
        {
            // No catch here, so exceptions reach the caller. LoadConfirmParticipationOptionAsync
            // turns them into false.
            return await DataManagerComp.Instance.GetConfirmParticipationOption();
        }

        /// <summary>
        /// LoadCreateAbsencesOptionAsync
        /// </summary>
        /// <param name="forceUpdate"></param>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task LoadCreateAbsencesOptionAsync(bool forceUpdate = false)
        {
            try
            {
                // On failure CreateAbsencesOption becomes false, the same as a disabled option.
                CreateAbsencesOption = await GetCreateAbsencesOption();
            }
            catch (Exception e)
            {
                CreateAbsencesOption = false;
            }
        }

        /// <summary>
        /// GetCreateAbsencesOption
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> GetCreateAbsencesOption()
        {
            // Passes exceptions through to the caller. Only the Load variant catches them.
            return await DataManagerComp.Instance.GetCreateAbsencesOption();
        }

        /// <summary>
        /// LoadShowUserCodeOptionAsync
        /// </summary>
        /// <param name="forceUpdate"></param>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task LoadShowUserCodeOptionAsync(bool forceUpdate = false)
        {
            try
            {
                // On failure ShowUserCodeOption becomes false.
                ShowUserCodeOption = await GetShowUserCodeOption();
            }
            catch (Exception e)
            {
                ShowUserCodeOption = false;
            }
        }

        /// <summary>
        /// GetShowUserCodeOption
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> GetShowUserCodeOption()
        {
            // Passes exceptions through to the caller. Only the Load variant catches them.
            return await DataManagerComp.Instance.GetShowUserCodeOption();
        }

        /// <summary>
        /// Loads Push behavior related Statusflag
        /// </summary>
        /// <param name="forceUpdate">True to forcefully update the trainer else false</param>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task LoadPushBehaviorAsync(bool forceUpdate = false)
        {
            try
            {
                // Akavache throws when the key is absent. Catch replaces that error with an empty
                // handle, so verification still runs.
                var handle = await BlobCache.UserAccount.GetObject<string>("education_push_token")
                    .Catch(Observable.Return(string.Empty));
                // PushBehavior takes the verification result. A missing user gives false, and any
                // exception also sets false.
                PushBehavior = await GetPushVerification(handle);
            }
            catch (Exception e)
            {
                PushBehavior = false;
            }
        }

        /// <summary>
        /// Gets Push Behavior inspection
        /// </summary>
        /// <param name="forceUpdate"></param>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<string> GetPushInspectionAsync(bool forceUpdate = false)
        {
            try
            {
                // Reads the stored push token the same way as LoadPushBehaviorAsync, with an empty
                // handle when it is missing.
                var handle = await BlobCache.UserAccount.GetObject<string>("education_push_token")
                    .Catch(Observable.Return(string.Empty));
                return await GetPushInspection(handle);
            }
            catch (Exception e)
            {
                // Returns the same code that GetPushInspection returns when no authenticated user
                // exists, so both failures look alike to callers.
                return "E2100";
            }
        }

        /// <summary>
        /// Sends a test push notification
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<string> SendTestPushAsync()
        {
            try
            {
                // Any exception from the send becomes the same code as a missing user.
                return await SendTestPush();
            }
            catch (Exception e)
            {
                return "E2100";
            }
        }

        /// <summary>
        /// Gets Push Behavior
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<int> GetPushBehavior()
        {
            try
            {
                // The awaited result passes through unchanged. Any exception returns 2 instead.
                return await DataManagerComp.Instance.GetPushBehaviorAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                /*Nicht gesetzt*/
                return 2;
            }
        }

        /// <summary>
        /// load and Set contact image
        /// </summary>
        /// <param name="forceUpdate">force update synchronously</param>
        /// <returns>Contact ImageAsync</returns>
        public bool LoadContactImage(bool forceUpdate = false)
        {
            // Not awaited. Image is updated when the observable yields, and the method returns
            // true at once.
            var obs = DataManagerComp.Instance.GetContactImage(forceUpdate);
            if (obs != null)
                obs.Subscribe(data =>
                        {
                            // A null value clears Image and is still broadcast.
                            if (data != null)
                            {
                                Image = data;
                                MessagingCenter.Send(this, ContactImageChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = data});
                            }
                            else
                            {
                                Image = null;
                                MessagingCenter.Send(this, ContactImageChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = null});
                            }
                        },
                        e =>
                        {
                            // On error the message has IsComplete false and no data, the same
                            // shape as a null image. Only completion sends IsComplete true.
                            MessagingCenter.Send(this, ContactImageChanged, new DataReceivedEventArgs {IsComplete = false, Data = null});
                        },
                        () =>
                        {
                            // Completion resends the last stored Image with IsComplete true.
                            MessagingCenter.Send(this, ContactImageChanged, new DataReceivedEventArgs {IsComplete = true, Data = Image});
                        });
            return true;
        }

        /// <summary>
        /// load and Set profile image
        /// </summary>
        /// <param name="forceUpdate">force update synchronously</param>
        /// <returns>Profile ImageAsync</returns>
        public async Task<bool> LoadProfileImage(bool forceUpdate = false)
        {
            // The observable comes from an awaited call, but the subscription itself is not
            // awaited, so true returns before any image arrives.
            var obs = await DataManagerComp.Instance.GetProfileImage(forceUpdate);
            if (obs != null)
                obs.Subscribe(data =>
                        {
                            // A null value clears ProfileImage and is still broadcast.
                            if (data != null)
                            {
                                ProfileImage = data;
                                MessagingCenter.Send(this, ProfileImageChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = data});
                            }
                            else
                            {
                                ProfileImage = null;
                                MessagingCenter.Send(this, ProfileImageChanged,
                                    new DataReceivedEventArgs {IsComplete = false, Data = null});
                            }
                        },
                        e =>
                        {
                            // On error the message has IsComplete false and no data, matching the
                            // contact image load.
                            MessagingCenter.Send(this, ProfileImageChanged,
                                new DataReceivedEventArgs {IsComplete = false, Data = null});
                        },
                        () =>
                        {
                            // Completion resends the last stored ProfileImage with IsComplete
                            // true.
                            MessagingCenter.Send(this, ProfileImageChanged,
                                new DataReceivedEventArgs {IsComplete = true, Data = ProfileImage});
                        });
            return true;
        }

        /// <summary>
        /// Loads Profile Image async
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<byte[]> LoadContactProfileImage(Guid? id)
        {
            try
            {
                // Loads another contact's image by id. The bytes are returned directly and are not
                // stored in ProfileImage; any exception yields null.
                return await DataManagerComp.Instance.GetContactProfileImageAsync(id);
            }
            catch (Exception e)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Loads Image async
        /// </summary>
        /// <param name="forceUpdate"></param>
        /// <param name="id"></param>
        /// <param name="width"></param>
        /// <param name="heigth"></param>
        /// <returns></returns>
        public async Task<ImageSource> LoadImage(bool forceUpdate, string id, int width, int heigth)
        {
            try
            {
                // Requests the image bytes at the given width and heigth.
                var data = await DataManagerComp.Instance.GetBildAsync(forceUpdate, id, width, heigth)
                    .ConfigureAwait(false);
                if (data != null)
                {
                    // FromStream takes a factory. Each load of the source gets a new MemoryStream
                    // over the same bytes instead of a stream that has already been read to its
                    // end.
                    return ImageSource.FromStream(() => new System.IO.MemoryStream(data));
                }
            }
            catch (Exception e)
            {
                // ignored
            }

            // Null when no bytes came back or when the call failed.
            return null;
        }

        /// <summary>
        /// Sends Profile Image async
        /// </summary>
        /// <param name="imageData">the profile image data</param>
        /// <returns>is image send or not</returns>
        public async Task<bool> SendProfileImage(byte[] imageData)
        {
            try
            {
                // Passes true as the first argument together with the bytes. Any exception yields
                // false.
                return await DataManagerComp.Instance.SendProfileImageAsync(true, imageData).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        ///  Removes Profile Image async
        /// </summary>
        /// <returns>is image removed or not</returns>
        public async Task<bool> DeleteProfileImage()
        {
            try
            {
                // Returns the server's answer, or false on any exception. ProfileImage is not
                // cleared here.
                return await DataManagerComp.Instance.DeleteProfileImageAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// get push verification result
        /// </summary>
        /// <returns>has token rules or not</returns>
        public async Task<bool> GetPushVerification(string handle)
        {
            // Without an authenticated user no request is sent, and the result is false.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return false;
            }

            // Every platform other than iOS, Android included, is reported as gcm. Only iOS
            // reports apns.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // Sends the platform, Register.AppId, the user's Eskey and the push handle, and passes
            // the result through unchanged.
            return await DataManagerComp.Instance.EsWsManager.GetPushVerification(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// get push message rules
        /// </summary>
        /// <param name="handle">push token</param>
        /// <returns>inspection succeed or not</returns>
        public async Task<string> GetPushInspection(string handle)
        {
            // Without an authenticated user no request is sent, and the code below is returned.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return "E2100";
            }

            // Same platform choice as GetPushVerification.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // The returned string comes straight from the web service manager.
            return await DataManagerComp.Instance.EsWsManager.GetPushInspection(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// send Push Test Notification
        /// </summary>
        /// <returns>success or not success</returns>
        public async Task<string> SendTestPush()
        {
            // Unlike the registration calls, no platform or handle is sent here, only the app id
            // and the user key.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return "E2100";
            }

            return await DataManagerComp.Instance.SendTestPush(Register.AppId, authUser.Eskey).ConfigureAwait(false);
        }

        /// <summary>
        /// SendPushRegistrations
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public async Task<bool> SendPushRegistrations(string handle)
        {
            // Without an authenticated user nothing is registered, and false is returned.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return false;
            }

            // Same platform choice as the other push calls: apns on iOS, gcm elsewhere.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // Sends the same four values as GetPushVerification to the plural registration
            // endpoint.
            return await DataManagerComp.Instance.EsWsManager.SendPushRegistrations(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// SendPushRegistration
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public async Task<bool> SendPushRegistration(string handle)
        {
            // Without an authenticated user nothing is registered, and false is returned.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return false;
            }

            // apns on iOS, gcm on every other platform.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // Sends the same four values to the single registration endpoint.
            return await DataManagerComp.Instance.EsWsManager.SendPushRegistration(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// SendPushRegistrationOld
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public async Task<bool> SendPushRegistrationOld(string handle)
        {
            // Without an authenticated user nothing is sent, and false is returned.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return false;
            }

            // apns on iOS, gcm on every other platform.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // Sends the same four values as the other registration calls through
            // SendPushRegistrationOld.
            return await DataManagerComp.Instance.EsWsManager.SendPushRegistrationOld(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// Send Push Deregistration
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public async Task<bool> SendPushDeregistration(string handle)
        {
            // Without an authenticated user nothing is deregistered, and false is returned.
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);
            if (authUser == null)
            {
                return false;
            }

            // apns on iOS, gcm on every other platform.
            var platform = "gcm";
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                platform = "apns";
            }

            // Sends the same four values so the server can drop this handle for the user.
            return await DataManagerComp.Instance.EsWsManager.SendPushDeregistration(platform, Register.AppId,
                authUser.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// Mark/Unmark of an Message
        /// </summary>
        /// <param name="messageId">Message Id/ Key</param>
        /// <param name="read">true or false</param>
        /// <returns>true or false</returns>
        public async Task<bool> MarkMessageAsRead(string messageId, bool read)
        {
            // Token from data controller provider
            var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync()
                .ConfigureAwait(false);
            // Without an authenticated user nothing is sent, and the result is false.
            if (authUser == null)
            {
                return false;
            }

            // Only the server-side flag changes. Messages and MessageCount keep their values until
            // LoadMessages runs again.
            return await DataManagerComp.Instance.EsWsManager
                .NachrichtAlsGelesenMarkieren(messageId, authUser.Eskey, read).ConfigureAwait(false);
        }

        /// <summary>
        /// clears the entire data
        /// </summary>
        public void ClearData()
        {
            // Sends no messages, so open pages keep showing old values until they load again.
            NextOperation = null;
            NextEvent = null;
            // MessageCount becomes "0", not null, so bound text shows a zero count.
            MessageCount = "0";
            Messages = null;
            Contact = null;
            CreateAbsencesOption = false;
            ConfirmParticipationOption = false;
            ShowUserCodeOption = false;
            PushBehavior = false;
            Image = null;
            ProfileImage = null;
            // New collections replace the caches instead of clearing them, so lookups and later
            // loads start from empty.
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            _calendarAppointmentsList = new List<AppointmentBase>();
            _absencesDictionary = new Dictionary<string, IEnumerable<Absence>>();
            _absencesList = new List<Absence>();
            AppointmentDetailEvent = null;
        }

        /// <summary>
        /// Change Password
        /// </summary>
        /// <param name="pwOld">Old Password</param>
        /// <param name="pwNew">New Password</param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> SendPasswordChange(string pwOld, string pwNew)
        {
            try
            {
                // Any exception yields false, so false stands both for a refused change and for a
                // failed request.
                return await DataManagerComp.Instance.SendPasswordChangeAsync(pwOld, pwNew).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// mail change request
        /// </summary>
        /// <param name="pw">password for service access</param>
        /// <param name="mail">new service mail address</param>
        /// <returns>success flag</returns>
        public async Task<bool> SendMailChange(string pw, string mail)

        {
            try
            {
                // Any exception yields false, the same as a refused mail change.
                return await DataManagerComp.Instance.SendMailChangeAsync(pw, mail).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// password reset request
        /// </summary>
        /// <param name="user">username</param>
        /// <param name="mail">service mail address</param>
        /// <param name="serverUrl">service mail login</param>
        /// <returns>success flag</returns>
        public async Task<bool> SendPasswordReset(string user, string mail, string serverUrl)

        {
            try
            {
                // Any exception yields false, the same as a refused reset request.
                return await DataManagerComp.Instance.SendPasswordResetAsync(user, mail, serverUrl)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// get ProfileImage Changeable flag
        /// </summary>
        /// <returns>true or false</returns>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> GetProfileImageChangeable()
        {
            try
            {
                // Any exception yields false, so a failed lookup reads as not changeable.
                return await DataManagerComp.Instance.GetProfileImageChangeableAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Get used Padorgs
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        public async Task<bool> GetUsedService(string serverUrl)
        {
            try
            {
                // Any exception yields false, the same as a negative answer for that serverUrl.
                return await DataManagerComp.Instance.GetUsedServiceAsync(serverUrl).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // ignored
            }

            return false;
        }
    }
}
