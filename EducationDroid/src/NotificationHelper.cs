using Android.Content;
using Android.Graphics;
using NotificationManager = Android.App.NotificationManager;
using Android.App;
using Education.VOs;

namespace Education.Droid
{
    /// <summary>
    /// Helper class to display local and remote notifications
    /// </summary>
    public class NotificationHelper : ContextWrapper
    {
        #region Class Variables
        private const string DEFAULT_TITLE = "Education";
        
        private NotificationManager _manager;

        /// <summary>
        /// Notification channel (FCM) for default iOS/ Android notifications
        /// </summary>
        public const string DEFAULT_CHANNEL = "de.valdalor.app.education.default";

        /// <summary>
        /// Displayed name of notification channel (FCM)
        /// </summary>
        public const string DEFAULT_CHANNEL_DISPLAY = "Education";
        #endregion Class Variables

        #region Private methods
        private NotificationManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    // The manager is fetched once and reused for channel creation and every
                    // Notify.
                    _manager = (NotificationManager)this.GetSystemService(NotificationService);
                }

                return _manager;
            }
        }

        // Adaptive icon for >= Android 7.0 (Nouget), before Xamarin single image without background
        private int SmallIcon
        {
            get
            {
                // Android 7.0 (Nouget)
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
                {
                    return Resource.Drawable.ic_notification; // p-512 (manual reduced)
                }
                else
                {
                    return Resource.Drawable.ic_notification_old;
                }
            }
        }

        private Bitmap LargeIcon
        {
            get
            {
                // The bitmap is decoded anew on each read.
                return BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.ic_notification);
            }
        }
        #endregion Private methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">Android context</param>
        public NotificationHelper(Context context) : base(context)
        {
            // Create notification channel for VERSION_CODES.O and above https://firebase.google.com/docs/cloud-messaging/android/client
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                NotificationChannel notificationChannel = new NotificationChannel(DEFAULT_CHANNEL, DEFAULT_CHANNEL_DISPLAY, NotificationImportance.Default)
                {
                    LightColor = (int)Android.Graphics.Color.Green,
                    LockscreenVisibility = NotificationVisibility.Private
                };

                Manager.CreateNotificationChannel(notificationChannel);
            }
        }

        /// <summary>
        /// Returns a notification builder according to parameters (e.g. used for displaying popups on pushes)
        /// </summary>
        /// <param name="instantNotification">Instant notification or push notification</param>
        /// <returns>Notification builder</returns>
        public Notification.Builder GetNotification(InstantNotification instantNotification)
        {
            // Create intent (start activity) and pending intent (click callback)
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity to the front instead of stacking a new one.
            intent.AddFlags(ActivityFlags.ClearTop);

            // Instant notification
            if (instantNotification.Type.Equals("alert"))
            {
                intent.PutExtra(Education.VOs.Register.PUSH_MESSAGE_TYPE, "-1");
            }
            else
            {
                intent.PutExtra(Education.VOs.Register.PUSH_MESSAGE_TYPE, instantNotification.Type);
            }

            // The request code follows the type, so each type keeps its own PendingIntent and
            // UpdateCurrent replaces the extras only of a notification of the same type.
            var pendingIntent = PendingIntent.GetActivity(this, instantNotification.Type.GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);

            // Android 8.0 (Oreo) or above
            Notification.Builder builder;
            // On API 26 and above the builder must name the channel created in the constructor.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                builder = new Notification.Builder(this.ApplicationContext, NotificationHelper.DEFAULT_CHANNEL)
                .SetContentTitle(instantNotification.Title)
                .SetContentText(instantNotification.Content)
                .SetSmallIcon(this.SmallIcon)
                .SetLargeIcon(this.LargeIcon)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true);
            }
            else
            {
                builder = new Notification.Builder(this.ApplicationContext)
                .SetContentTitle(instantNotification.Title)
                .SetContentText(instantNotification.Content)
                .SetSmallIcon(this.SmallIcon)
                .SetLargeIcon(this.LargeIcon)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true);
            }

            return builder;
        }

        /// <summary>
        /// Send the notification to the system to display it
        /// </summary>
        /// <param name="id">Identifier (unique)</param>
        /// <param name="notification">Prepared notification (notification builder)</param>
        public void Notify(int id, Notification.Builder notification)
        {
            // Reusing an id replaces the notification already shown with that id.
            Manager.Notify(id, notification.Build());
        }
    }
}
