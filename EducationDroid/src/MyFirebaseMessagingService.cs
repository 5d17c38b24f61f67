/*
 * Receives FCM messages and shows them as Android notifications. Messages are handled only when
 * their sender matches PROJECT_ID. A data message with a "synchronize" key is processed on a
 * background task: it is logged to App Center Analytics when analytics is enabled, passed to
 * PushHelper.Synchronize, and any notification returned is shown. A message without data but with
 * a notification part is shown directly as an "alert" when it has both a title and a body.
 * NotificationHelper, created in OnCreate, builds and posts every notification under id 1100, and
 * exceptions thrown on the main path are reported to App Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Akavache;

using Firebase.Messaging;
using Plugin.Settings;
using Education.Configuration;
using Plugin.Settings.Abstractions;
using Education.VOs;
using Education.Helpers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Education.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        #region GCM
        // Compared with RemoteMessage.From; messages from any other sender are ignored.
        private const string PROJECT_ID = "YOUR_FCM_SENDER_ID";             // Project-Id (FCM: project_info.project_number)
        private const string DEFAULT_TITLE = "Education";                   // App title
        private NotificationHelper notificationHelper;                      // Helper

        // FCM
        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }

        //OnCreate and OnMessageReceived are called in the main thread.
        //So the notification is actually called from the main thread.
        public override void OnCreate()
        {
            base.OnCreate();
            // The helper is created here because NotificationHelper's constructor also registers
            // the notification channel on Android 8.0 and above.
            notificationHelper = new NotificationHelper(this);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                if (message.From == PROJECT_ID)
                {
                    // Data messages take priority. A message carrying data but no "synchronize"
                    // key is dropped, even if it also has a notification part.
                    if (message.Data != null && message.Data.Count > 0)
                    {
                        var data = message.Data;

                        // Callback for synchronize restore
                        if (data.ContainsKey("synchronize"))
                        {
                            // The synchronize work runs on a thread-pool task and is not awaited,
                            // so OnMessageReceived returns before synchronization finishes.
                            Task.Run(async () =>
                            {
                                var pushHelper = new PushHelper();
                                var pushData = new PushData { Type = data["synchronize"] };

                                // A missing payload becomes an empty string, so PushData and the
                                // analytics dictionary never hold null for it.
                                if (data.ContainsKey("payload"))
                                {
                                    pushData.Payload = data["payload"];
                                }
                                else
                                {
                                    pushData.Payload = string.Empty;
                                }

                                if (await Analytics.IsEnabledAsync())
                                {
                                    Analytics.TrackEvent("MessageReceived", new Dictionary<string, string> {{"Type", pushData.Type},  { "Payload", pushData.Payload }});
                                }

                                // A notification is shown only when Synchronize returns a non-null
                                // result with non-null Content.
                                var notification = await pushHelper.Synchronize(pushData);

                                if(notification != null && notification.Content != null)
                                {
                                    // Display notification
                                    var notificationBuilder = notificationHelper.GetNotification(notification);
                                    if (notificationBuilder != null)
                                    {
                                        // Every notification uses id 1100, so a new one replaces
                                        // the notification currently shown instead of stacking.
                                        notificationHelper.Notify(1100, notificationBuilder);
                                    }
                                }
                            });
                        }
                    }
                    else if(message.GetNotification() != null)
                    {
                        string title = message.GetNotification().Title ?? string.Empty;
                        string body = message.GetNotification().Body ?? string.Empty;

                        // Both title and body must be non-empty. For example, a notification with
                        // a title but no body shows nothing.
                        if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(body))
                        {
                            var notification = new InstantNotification
                            {
                                Title = title,
                                Content = body,
                                Type = "alert"
                            };

                            var notificationBuilder = notificationHelper.GetNotification(notification);
                            if (notificationBuilder != null)
                            {
                                notificationHelper.Notify(1100, notificationBuilder);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion GCM
    }
}
