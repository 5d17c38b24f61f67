/*
 * Turns the server's REST endpoints into typed methods. Each one builds a path, sends it through
 * the base class's SendAsync under the API base of the server URL, and reads the reply as JSON, as
 * bytes or as a success flag. There are two families of helpers. CallAsync, TryCallAsync, GetAsync
 * and GetBytesAsync fetch the server URL and token from DataManagerComp before every request.
 * CallToAsync, SendToAsync and GetFromAsync take both values from their caller. The Call helpers
 * hand back a reply only after EnsureSuccess has seen it, while the Send and Try helpers report
 * the status as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Education.Exceptions;
using Education.Helpers;
using Education.VOs;
using EducationCore.DataControllerCore;
using Newtonsoft.Json;

namespace Education.DataController
{
    /// <summary>
    /// The app's web-service calls. Every path lies under the API base of the server's generation
    /// (classic "wsv2/", ECS "api/"); calls without server and token arguments take them from the
    /// data manager.
    /// </summary>
    public class WsManagerComp : WsManagerCore
    {
        /// <summary>
        /// The same message goes to every SendAsync call in this class and to EnsureSuccess, and
        /// the exception for a missing server URL uses it too.
        /// </summary>
        private const string CallFailed = "Der Aufruf des Web-Service ist fehlgeschlagen.";

        /// <summary>
        /// Gives the base class the persisted Settings.UseECS flag, read again on every access
        /// rather than kept here.
        /// </summary>
        protected override bool UseEcs => Settings.UseECS;

        private async Task<string> GetServerUrlAsync()
        {
            var serverUrl = await DataManagerComp.Instance.GetServerUrlAsync().ConfigureAwait(false);
            // A null or empty URL throws before any request is built, so no call ever goes to an
            // empty host.
            if (string.IsNullOrEmpty(serverUrl))
                throw new esConfigException(CallFailed);
            return serverUrl;
        }

        private static Task<string> GetTokenAsync()
        {
            // Asks the auth manager for the token anew on each call; this class keeps no copy.
            return DataManagerComp.Instance.EsAuthManager.GetAuthTokenAsync();
        }

        private static StringContent Json(object value)
        {
            // Serializes with Json.NET into a UTF-8 body labelled application/json. Anonymous
            // objects keep their member names as keys, so new { userId = k, read } produces the
            // keys userId and read.
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }

        private static string Query(params (string Name, string Value)[] values)
        {
            // Builds the query in argument order, escapes each value and turns null into an empty
            // value. For example, ("a", "x y") and ("b", null) give ?a=x%20y&b=.
            return "?" + string.Join("&", values.Select(v => v.Name + "=" + Uri.EscapeDataString(v.Value ?? string.Empty)));
        }

        /// <summary>
        /// Sends a call with the given server and token and returns the successful reply.
        /// </summary>
        private async Task<HttpResponseMessage> CallToAsync(HttpMethod method, string serverUrl, string path, string authToken,
            HttpContent content = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The path is joined to the API base derived from serverUrl, not to serverUrl itself.
            var response = await SendAsync(method, CombineUrl(GetApiBase(serverUrl), path), authToken, content, CallFailed,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // Runs before the return, so ReadJsonAsync and the byte reader only ever receive
            // replies that passed this check.
            EnsureSuccess(response, CallFailed);
            return response;
        }

        /// <summary>
        /// Sends a call with the stored server and token and returns the successful reply.
        /// </summary>
        private async Task<HttpResponseMessage> CallAsync(HttpMethod method, string path, HttpContent content = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The server URL is awaited before the token, so a missing URL throws without asking
            // the auth manager for a token.
            return await CallToAsync(method, await GetServerUrlAsync().ConfigureAwait(false), path,
                await GetTokenAsync().ConfigureAwait(false), content, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a call with the stored server and token; true when the server accepted it.
        /// </summary>
        private async Task<bool> TryCallAsync(HttpMethod method, string path, HttpContent content = null)
        {
            // Unlike CallAsync, this does not call EnsureSuccess, so a refused request yields
            // false. A missing server URL still throws from GetServerUrlAsync.
            return await SendToAsync(method, await GetServerUrlAsync().ConfigureAwait(false), path,
                await GetTokenAsync().ConfigureAwait(false), content).ConfigureAwait(false);
        }

        private async Task<T> GetAsync<T>(string path)
        {
            return await ReadJsonAsync<T>(await CallAsync(HttpMethod.Get, path).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a call with the given server and token; true when the server accepted it.
        /// </summary>
        private async Task<bool> SendToAsync(HttpMethod method, string serverUrl, string path, string authToken, HttpContent content)
        {
            var response = await SendAsync(method, CombineUrl(GetApiBase(serverUrl), path), authToken, content, CallFailed)
                .ConfigureAwait(false);
            // Any status outside the 2xx range gives false, and the reply body is not read.
            return response.IsSuccessStatusCode;
        }

        private async Task<T> GetFromAsync<T>(string serverUrl, string path, string authToken)
        {
            return await ReadJsonAsync<T>(await CallToAsync(HttpMethod.Get, serverUrl, path, authToken).ConfigureAwait(false))
                .ConfigureAwait(false);
        }

        private async Task<byte[]> GetBytesAsync(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await CallAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
            // The same token can cancel both the request and the reading of the body.
            return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }

        #region Messages

        public Task<IEnumerable<Message>> GetMessages()
        {
            return GetAsync<IEnumerable<Message>>("messages");
        }

        public Task<bool> NachrichtAlsGelesenMarkieren(string messageId, string userEskey, bool read)
        {
            // Sends a PUT whose JSON body carries the user key as userId together with the read
            // flag. The caller gets TryCallAsync's bool, never the reply body.
            return TryCallAsync(HttpMethod.Put, $"messages/{messageId}/read", Json(new { userId = userEskey, read }));
        }

        public Task<byte[]> GetMessageAttachment(string messageId, string attachmentKey, CancellationToken cancellationToken)
        {
            return GetBytesAsync($"messages/{messageId}/attachments/{attachmentKey}", cancellationToken);
        }

        #endregion

        #region Calendar

        /// <summary>
        /// All appointments of the range, each wrapped with its type, its data and the time it was
        /// fetched.
        /// </summary>
        public async Task<IEnumerable<AppointmentBase>> GetCalendarAppointments(string from, string to)
        {
            // One escaped query string is reused for all five endpoint requests.
            var range = Query(("from", from), ("to", to));
            var appointments = new List<AppointmentBase>();
            // The five requests run one after another, and a failure in any of them throws away
            // what was already fetched. The list keeps the order: events, operations, practical
            // training units, absences, vacations.
            appointments.AddRange((await GetAsync<List<Event>>("events" + range).ConfigureAwait(false)).Select(e => new AppointmentBase(e)));
            appointments.AddRange((await GetAsync<List<Operation>>("operations" + range).ConfigureAwait(false)).Select(e => new AppointmentBase(e)));
            appointments.AddRange((await GetAsync<List<PracticalTrainingUnit>>("practicaltrainingunits" + range).ConfigureAwait(false)).Select(e => new AppointmentBase(e)));
            appointments.AddRange((await GetAsync<List<Absence>>("absences" + range).ConfigureAwait(false)).Select(e => new AppointmentBase(e)));
            appointments.AddRange((await GetAsync<List<Vacation>>("vacations" + range).ConfigureAwait(false)).Select(e => new AppointmentBase(e)));
            // A single timestamp, taken after the last request, is given to every appointment, so
            // they all carry the same Fetched value.
            var fetched = DateTime.Now;
            foreach (var appointment in appointments)
                appointment.Fetched = fetched;
            return appointments;
        }

        public Task<Event> GetEvent(Guid? id)
        {
            // A null id interpolates as an empty string, which gives the path events/ with nothing
            // after it.
            return GetAsync<Event>($"events/{id}");
        }

        public Task<Operation> GetOperation(Guid? id)
        {
            return GetAsync<Operation>($"operations/{id}");
        }

        public Task<PracticalTrainingUnit> GetPracticalTrainingUnit(Guid? id)
        {
            return GetAsync<PracticalTrainingUnit>($"practicaltrainingunits/{id}");
        }

        public Task<Absence> GetAbsence(Guid? id)
        {
            return GetAsync<Absence>($"absences/{id}");
        }

        public async Task<CheckResult> ConfirmParticipation(Guid eventId)
        {
            // Sends a POST with no body; the reply must pass EnsureSuccess before it is read as
            // the check result.
            var response = await CallAsync(HttpMethod.Post, $"events/{eventId}/participation").ConfigureAwait(false);
            return await ReadJsonAsync<CheckResult>(response).ConfigureAwait(false);
        }

        public Task<bool> GetShowUserCodeOption()
        {
            // Each option endpoint is read as a bare JSON bool.
            return GetAsync<bool>("options/showusercode");
        }

        public Task<bool> GetConfirmParticipationOption()
        {
            return GetAsync<bool>("options/confirmparticipation");
        }

        public Task<bool> GetCreateAbsencesOption()
        {
            return GetAsync<bool>("options/createabsences");
        }

        #endregion

        #region Absences

        /// <summary>
        /// The absences of the range; each is its own Data.
        /// </summary>
        public async Task<IEnumerable<Absence>> GetAbsences(string from, string to)
        {
            var absences = await GetAsync<List<Absence>>("absences" + Query(("from", from), ("to", to))).ConfigureAwait(false);
            // Setting Data to the absence itself means that reading Data on any item of this list
            // yields that same item.
            foreach (var absence in absences)
                absence.Data = absence;
            return absences;
        }

        public Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            return GetAsync<IEnumerable<AbsenceReason>>("absences/reasons");
        }

        public Task<int> GetAbsencesPeriod()
        {
            return GetAsync<int>("absences/period");
        }

        /// <summary>
        /// The body may carry a certificate photo in base64, too long for FormUrlEncodedContent.
        /// </summary>
        public async Task<bool> CreateAbsenceAsync(Dictionary<string, string> parameters)
        {
            // Goes through CallAsync, so a refused request throws instead of returning false; the
            // method returns true only when nothing threw.
            await CallAsync(HttpMethod.Post, "absences", new MyFormUrlEncodedContent(parameters)).ConfigureAwait(false);
            return true;
        }

        #endregion

        #region Contact and images

        public Task<Contact> GetContact()
        {
            return GetAsync<Contact>("contact");
        }

        public Task<Contact> GetTrainer(string trainerId)
        {
            return GetAsync<Contact>($"contacts/{trainerId}");
        }

        public Task<Facility> GetFacility(string id)
        {
            return GetAsync<Facility>($"facilities/{id}");
        }

        public Task<byte[]> GetProfileImage()
        {
            return GetBytesAsync("contact/profileimage");
        }

        public Task<byte[]> GetContactProfileImage(Guid? id)
        {
            return GetBytesAsync($"contacts/{id}/profileimage");
        }

        public Task<bool> SendProfileImageAsync(string serverUrl, byte[] image, string token)
        {
            // The image bytes go out raw, and no content type is set on them here.
            return SendToAsync(HttpMethod.Post, serverUrl, "contact/profileimage", token, new ByteArrayContent(image));
        }

        public Task<bool> DeleteProfileImageAsync(string serverUrl, string token)
        {
            return SendToAsync(HttpMethod.Delete, serverUrl, "contact/profileimage", token, null);
        }

        public Task<bool> GetProfileImageChangeableAsync(string serverUrl, string token)
        {
            return GetFromAsync<bool>(serverUrl, "contact/profileimage/changeable", token);
        }

        #endregion

        #region Account

        public Task<bool> SendPasswordChangeAsync(string serverUrl, string pwOld, string pwNew, string token)
        {
            return SendToAsync(HttpMethod.Post, serverUrl, "account/password", token,
                Json(new { oldPassword = pwOld, newPassword = pwNew }));
        }

        public Task<bool> SendMailChangeAsync(string serverUrl, string pw, string mail, string token)
        {
            return SendToAsync(HttpMethod.Post, serverUrl, "account/mail", token, Json(new { password = pw, mail }));
        }

        public Task<bool> SendPasswordResetAsync(string serverUrl, string user, string mail)
        {
            // Sends no token; the account is named only by the user name and mail in the body.
            return SendToAsync(HttpMethod.Post, serverUrl, "account/passwordreset", null, Json(new { userName = user, mail }));
        }

        /// <summary>
        /// True when the server is of the ECS generation, which serves an OpenID configuration.
        /// </summary>
        public async Task<bool> GetUsedServiceAsync(string serverUrl)
        {
            // Skips GetApiBase, so this path sits right under the server URL whatever the
            // generation. No token is sent, and any non-success status reads as false.
            var response = await SendAsync(HttpMethod.Get, CombineUrl(serverUrl, "auth/.well-known/openid-configuration"),
                null, null, CallFailed).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }

        #endregion

        #region Push

        private static string PushQuery(string platform, string appId, string userId, string handle)
        {
            // Carries the four push values in the query string, for the GET and DELETE calls that
            // send no body.
            return Query(("platform", platform), ("appId", appId), ("userId", userId), ("handle", handle));
        }

        private static StringContent PushRegistration(string platform, string appId, string userId, string handle)
        {
            // Carries the same four values as a JSON body, for the POST registration calls.
            return Json(new { platform, appId, userId, handle });
        }

        public Task<int> GetPushBehaviorAsync(string serverUrl, string token)
        {
            return GetFromAsync<int>(serverUrl, "push/behavior", token);
        }

        public Task<string> SendTestPush(string appId, string userId, string token, string serverUrl)
        {
            // The reply must pass EnsureSuccess, and its body is returned read as a JSON string.
            return PostForCodeAsync(serverUrl, "push/test", token, Json(new { appId, userId }));
        }

        private async Task<string> PostForCodeAsync(string serverUrl, string path, string token, HttpContent content)
        {
            return await ReadJsonAsync<string>(await CallToAsync(HttpMethod.Post, serverUrl, path, token, content).ConfigureAwait(false))
                .ConfigureAwait(false);
        }

        public Task<bool> GetPushVerification(string platform, string appId, string userId, string handle)
        {
            return GetAsync<bool>("push/verification" + PushQuery(platform, appId, userId, handle));
        }

        public Task<string> GetPushInspection(string platform, string appId, string userId, string handle)
        {
            return GetAsync<string>("push/inspection" + PushQuery(platform, appId, userId, handle));
        }

        public Task<bool> SendPushRegistrations(string platform, string appId, string userId, string handle)
        {
            return TryCallAsync(HttpMethod.Post, "push/registrations", PushRegistration(platform, appId, userId, handle));
        }

        public Task<bool> SendPushRegistration(string platform, string appId, string userId, string handle)
        {
            return TryCallAsync(HttpMethod.Post, "push/registration", PushRegistration(platform, appId, userId, handle));
        }

        public Task<bool> SendPushRegistrationOld(string platform, string appId, string userId, string handle)
        {
            // Sends exactly what SendPushRegistration sends, to push/registration.
            return SendPushRegistration(platform, appId, userId, handle);
        }

        public Task<bool> SendPushDeregistration(string platform, string appId, string userId, string handle)
        {
            // A DELETE carries no body here, so the registration to remove is named by the query
            // string.
            return TryCallAsync(HttpMethod.Delete, "push/registration" + PushQuery(platform, appId, userId, handle));
        }

        #endregion
    }
}
