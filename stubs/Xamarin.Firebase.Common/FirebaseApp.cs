// Stand-in for the Xamarin.Firebase.Common package (com.google.firebase.FirebaseApp), which no registry
// here serves and which needs Android and google-services.json: InitializeApp only records the app.
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        FirebaseApp(Context context) { ApplicationContext = context; }
        public Context ApplicationContext { get; }
        public static FirebaseApp Instance { get; private set; }
        public static FirebaseApp InitializeApp(Context context) => Instance ??= new FirebaseApp(context);
    }
}
