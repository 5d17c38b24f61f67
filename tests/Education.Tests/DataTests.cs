/*
 * Each test signs a seeded user in against a server from WebServiceFixture. It then drives the
 * shared DataManagerComp singleton and compares what comes back, or what is logged, with the seed.
 * Tests that change data first take their own copy of the seed and rewrite that file between
 * calls. The server's Store reads the seed again when the file's write time changes, so the next
 * fetch sees the edit. The App collection groups these tests with the other app tests in one xUnit
 * collection, so they share the fixture and do not run in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Education.DataController;
using Education.VOs;
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// The rules the data jobs rest on, through DataManagerComp and DataUiManager against the
    /// web-service stand-in.
    /// </summary>
    [Collection("App")]
    public class DataTests
    {
        /// <summary>
        /// First day of the current month at midnight: on the 17th, AddDays(1 - 17) moves back 16
        /// days to the 1st.
        /// </summary>
        private static readonly DateTime MonthStart = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        private static readonly string From = MonthStart.ToString("yyyy-MM-ddTHH:mm:ss");
        /// <summary>
        /// The window ends at the last second of the next month: the 1st plus two months, minus one
        /// second, gives 23:59:59 on the last day of the month after, so the window covers this
        /// month and the next; all three values are computed once, when the class is first used.
        /// </summary>
        private static readonly string To = MonthStart.AddMonths(2).AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss");

        private readonly WebServiceFixture _fixture;

        public DataTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// One instance serves every test, so login state and cached data carry from one test to
        /// the next, which is why each test logs in first.
        /// </summary>
        private static DataManagerComp Data => DataManagerComp.Instance;

        /// <summary>
        /// Runs once per server generation. Both must yield the same values, although the two serve
        /// differently named fields, for example contactId against kontaktId.
        /// </summary>
        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public async Task BothGenerationsReadTheirJson(string generation)
        {
            await WebServiceFixture.LoginAsync(_fixture.Server(generation), "anna.berger", "Start123!");

            // Sorted by creation date, so the check does not depend on the order the server sends.
            var messages = (await Data.GetMessages(true)).OrderBy(m => m.CreationDate).ToList();
            Assert.Equal(new[] { "Willkommen", "Stundenplan", "Praxiseinsatz" }, messages.Select(m => m.Subject));
            Assert.Equal("Petra Lang", messages[1].Sender);
            Assert.Equal("Stundenplan.txt", messages[1].Attachments.Single().Name);
            Assert.Equal("3c4d5e6f-7a8b-4c9d-9e0f-1a2b3c4d0021", messages[1].Attachments.Single().Key);

            var appointments = (await Data.GetCalendarAppointments(From, To, true)).ToList();
            // Every appointment must carry the time it was fetched.
            Assert.All(appointments, a => Assert.NotEqual(default(DateTime), a.Fetched));
            // Assert.Equal compares sequences in order and Distinct keeps first appearances, so
            // the types must also first appear in this order.
            Assert.Equal(new[] { AppointmentType.Event, AppointmentType.Operation, AppointmentType.PracticalTrainingUnit, AppointmentType.Absence, AppointmentType.Vacation },
                appointments.Select(a => a.Type).Distinct());
            var lesson = (Event)appointments.First(a => a.Type == AppointmentType.Event).Data;
            Assert.Equal("Raum 1.12", lesson.RoomDescription);
            Assert.Equal("Pflege 2026", lesson.CourseTitle);
            var operation = (Operation)appointments.First(a => a.Type == AppointmentType.Operation).Data;
            Assert.Equal("Klinikum Mitte", operation.FacilityDisplayname);
            // The seeded operation falls on the 14th of the run's month, MonthStart plus 13 days.
            Assert.Equal(MonthStart.AddDays(13), operation.From);

            var contact = await Data.GetContact(true);
            Assert.Equal("Anna", contact.Name);
            Assert.Equal("anna.berger@example.org", contact.Mail);
            Assert.Equal("10115", contact.Postalcode);
            // The facility is looked up by the operation's id, which ties the two calls together.
            var facility = await Data.GetFacility(operation.FacilityEsId.ToString(), true);
            Assert.Equal("Klinikweg 10", facility.StrasseDienstlich);
        }

        [Fact]
        public async Task ChangeLogRecordsNewChangedAndRemovedAppointments()
        {
            // A private copy of the seed, so the edits below reach only the server started for it.
            var seed = _fixture.CopyOfSeed();
            await WebServiceFixture.LoginAsync(_fixture.Server("ecs", seedFile: seed), "anna.berger", "Start123!");
            // The first pass records the current appointments; the count taken after it separates
            // its log entries from those of the second pass.
            await Data.CheckPersistAppointmentLog(await Data.GetCalendarAppointments(From, To, true), From, To);
            var before = (await DataUiManager.Instance.GetUserLogEntries()).Count;

            // Two edits: an event's title changes, and a vacation's id is swapped, which the log
            // sees as one vacation removed and another added.
            var text = File.ReadAllText(seed)
                .Replace("\"Grundlagen der Pflege\"", "\"Grundlagen der Pflege II\"")
                .Replace("\"id\": \"9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000041\"", "\"id\": \"9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000049\"");
            // The new write time makes the server load the edited seed on its next request.
            File.WriteAllText(seed, text);
            await Data.CheckPersistAppointmentLog(await Data.GetCalendarAppointments(From, To, true), From, To);

            var all = await DataUiManager.Instance.GetUserLogEntries();
            // Keeps the first all.Count - before entries as the new ones, so the test counts on
            // the list holding the newest entries first.
            var entries = all.Take(all.Count - before).ToList();
            Assert.Contains(entries, e => e.Type == UserLogEntryType.Event && e.Action == UserLogEntryAction.Updated
                                          && e.Anchor == "9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000001");
            Assert.Contains(entries, e => e.Type == UserLogEntryType.Vacation && e.Action == UserLogEntryAction.Deleted
                                          && e.RelatedKey == Guid.Parse("9a8b7c6d-5e4f-4a3b-8c2d-1e0f00000041"));
            Assert.Contains(entries, e => e.Type == UserLogEntryType.Vacation && e.Action == UserLogEntryAction.Created);
        }

        [Fact]
        public async Task ChangeLogRecordsNewAndChangedMessages()
        {
            var seed = _fixture.CopyOfSeed();
            await WebServiceFixture.LoginAsync(_fixture.Server("classic", seedFile: seed), "anna.berger", "Start123!");
            await Data.CheckPersistMessageLog(await Data.GetMessages(true));
            // First() is taken as the latest entry; after the first pass it must be a message
            // import.
            var imported = (await DataUiManager.Instance.GetUserLogEntries()).First();
            Assert.Equal((UserLogEntryType.Message, UserLogEntryAction.Created), (imported.Type, imported.Action));

            // Renaming a subject must give an update entry anchored at that message's id.
            File.WriteAllText(seed, File.ReadAllText(seed).Replace("\"Willkommen\"", "\"Herzlich willkommen\""));
            await Data.CheckPersistMessageLog(await Data.GetMessages(true));

            var changed = (await DataUiManager.Instance.GetUserLogEntries()).First();
            Assert.Equal((UserLogEntryType.Message, UserLogEntryAction.Updated), (changed.Type, changed.Action));
            Assert.Equal("3c4d5e6f-7a8b-4c9d-9e0f-1a2b3c4d0001", changed.Anchor);

            // Inserts a new message at the head of the seed's message array; its log entry must
            // keep a readable text under the key new.
            File.WriteAllText(seed, File.ReadAllText(seed).Replace("\"messages\": [", "\"messages\": [ {\"id\": \"3c4d5e6f-7a8b-4c9d-9e0f-1a2b3c4d0009\", \"subject\": \"Prüfungstermine\", \"content\": \"x\", \"isPublic\": true, \"daysAgo\": 0, \"attachments\": []},"));
            await Data.CheckPersistMessageLog(await Data.GetMessages(true));

            var added = (await DataUiManager.Instance.GetUserLogEntries()).First();
            Assert.Equal("Neue Mitteilung wurde importiert 'Prüfungstermine'", added.MessagesKeyValue["new"]);
        }

        [Fact]
        public async Task EqualAppointmentsLoadedTwiceCountOnceInASet()
        {
            await WebServiceFixture.LoginAsync(_fixture.Server("ecs"), "anna.berger", "Start123!");
            var first = (await Data.GetCalendarAppointments(From, To, true)).ToList();
            var second = (await Data.GetCalendarAppointments(From, To, true)).ToList();

            // Each load gives new objects. The set ends with first.Count items only if equal
            // appointments (and, in the next line, their Data objects) compare equal by value and
            // hash alike, and the first load held no duplicates.
            Assert.Equal(first.Count, new HashSet<AppointmentBase>(first.Concat(second)).Count);
            Assert.Equal(first.Count, new HashSet<object>(first.Concat(second).Select(a => a.Data)).Count);
        }

        [Fact]
        public async Task CachedDataComesFirstAndIsRefetchedOnlyWhenThePredicateSays()
        {
            var seed = _fixture.CopyOfSeed();
            await WebServiceFixture.LoginAsync(_fixture.Server("ecs", seedFile: seed), "anna.berger", "Start123!");
            // The forced load fills the cache with the old street before the seed is edited.
            await Data.GetContact(true);
            File.WriteAllText(seed, File.ReadAllText(seed).Replace("\"Lindenstraße 1\"", "\"Lindenstraße 9\""));

            // Rx ToList gathers every value the observable emits until it completes. Unforced,
            // that is only the cached contact; forced, it is the cached one first and then the
            // refetched one.
            var fresh = await Data.GetContact().ToList();
            var forced = await Data.GetContact(true).ToList();

            Assert.Equal(new[] { "Lindenstraße 1" }, fresh.Select(c => c.Street));
            Assert.Equal(new[] { "Lindenstraße 1", "Lindenstraße 9" }, forced.Select(c => c.Street));
        }

        [Fact]
        public async Task CreatingAnAbsenceSendsThePopupsFields()
        {
            // A different seeded user, whose absences the new one joins.
            await WebServiceFixture.LoginAsync(_fixture.Server("classic"), "clara.wolf", "Start123!");
            var begin = MonthStart.AddDays(9).AddHours(8);
            // The same fields the absence popup sends. The certificate is 100000 bytes, which
            // Base64 turns into 133336 characters, so a large request body must go through.
            var parameters = new Dictionary<string, string>
            {
                ["comment"] = "Fieber",
                ["reasonId"] = "1",
                ["isAllDay"] = "False",
                ["begin"] = begin.ToString("yyyy-MM-dd HH:mm:ss"),
                ["end"] = begin.AddHours(4).ToString("yyyy-MM-dd HH:mm:ss"),
                ["certificateName"] = "Attest.jpg",
                ["certificate"] = Convert.ToBase64String(new byte[100000])
            };

            Assert.True(await Data.CreateAbsenceAsync(parameters));

            // GetAbsences gives an awaitable whose result is itself awaitable, so two awaits are
            // needed to reach the list.
            var absences = await await Data.GetAbsences(From, To, true);
            var created = absences.Single(a => a.From == begin);
            // The reason id sent is read back as the reason's name, and the end time and all-day
            // flag as they were sent.
            Assert.Equal("Krankheit", created.Reason);
            Assert.Equal(begin.AddHours(4), created.To);
            Assert.False(created.isAllDay);
        }
    }
}
