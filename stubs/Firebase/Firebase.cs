// Stands in for Xamarin.Firebase.Messaging, Iid and Crash: the device's "push" delivers a message
// to the app's service for com.google.firebase.MESSAGING_EVENT (with no text, a data-only message,
// which has no notification payload), "token" a new token to the one for
// com.google.firebase.INSTANCE_ID_EVENT; FirebaseCrash prints to the log.
using System;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        internal static void Deliver(string body) =>
            For<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").OnMessageReceived(new RemoteMessage(body));
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(string body) { notification = body.Length > 0 ? new Notification(body) : null; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string body) { Body = body; }

            public string Body { get; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }

        internal static void Refresh()
        {
            FirebaseInstanceId.Instance.Token = Guid.NewGuid().ToString("N");
            For<FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT").OnTokenRefresh();
        }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; internal set; }
    }
}

namespace Firebase.Crash
{
    public static class FirebaseCrash
    {
        public static void Report(Exception exception) => Console.Error.WriteLine("E/FirebaseCrash: " + exception);

        public static void Log(string message) => Console.Error.WriteLine("I/FirebaseCrash: " + message);
    }
}
