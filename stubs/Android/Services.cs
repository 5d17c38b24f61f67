// Stand-ins for Google Play services, Firebase (instance id, messaging) and AndroidX: the types
// the Android head uses. The device host delivers push messages to the messaging service and
// refreshes the instance id's token.
using System.Collections.Generic;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success here, unlike the library, which checks the device's Play
        /// services.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        /// <summary>
        /// Gives only two strings, SUCCESS for 0 and SERVICE_MISSING for any other code, whereas
        /// the library names each code.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The device's push token; the device host sets it when it refreshes the token.</summary>
        public string Token { get; set; }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(string from, IDictionary<string, string> data, Notification notification)
        {
            From = from;
            Data = data ?? new Dictionary<string, string>();
            _notification = notification;
        }

        private readonly Notification _notification;

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnDeletedMessages()
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }
}
