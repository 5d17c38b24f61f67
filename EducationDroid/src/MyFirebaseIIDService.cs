/*
 * When FCM refreshes the registration token, the service reads the current token and stores it in
 * Akavache's UserAccount cache under the key "education_push_token".
 */
using Android.App;
using Firebase.Iid;
using Akavache;
using System.Reactive.Linq;


namespace Education.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        // FCM
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            SendRegistrationToServer(refreshedToken);
        }

        // Stores the token locally under a fixed key, so each refresh overwrites the previous
        // value.
        void SendRegistrationToServer(string token)
        {
            // Register devices
            BlobCache.UserAccount.InsertObject("education_push_token", token);
        }
    }
}
