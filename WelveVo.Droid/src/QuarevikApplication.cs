using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Runtime;
using WelveVo.Services;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// The app's Application class (welvevo.droid.QuarevikApplication in the manifest). Before any
    /// screen or service starts it points the offline database at the app's data folder and
    /// restores the cached session values; signing in is still the log-in screen's work.
    /// </summary>
    [Application(Name = "welvevo.droid.QuarevikApplication")]
    public class QuarevikApplication : Application
    {
        public const string DatabaseFileName = "welvevo.db3";

        static Context context;

        public QuarevikApplication() { }
        public QuarevikApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            context = this;

            // The data folder is the platform's (on the device stand-in, the host sets it first).
            var dataFolder = FileSystem.AppDataDirectory;
            Directory.CreateDirectory(dataFolder);
            Config.QUAREVIK_DB_PATH = Path.Combine(dataFolder, DatabaseFileName);

            AuthService.Instance.SetCachedData();
        }

        /// <summary>The application, or the main screen once it has registered itself.</summary>
        public static Context getContext() => context;

        public static void setContext(Context ctx) => context = ctx;
    }
}
