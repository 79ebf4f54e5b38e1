// The start: what the Android host does for the app and no more. It creates the app's [Application]
// class, calls OnCreate, starts the MainLauncher activity, and pumps the main looper; it prints which
// activity is on top and every dialog the app shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace CalnoTor.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Looper.Prepare();

            var applicationType = typeof(CalnoTor.MainApplication).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();

            ActivityStack.Changed += (sender, e) => Console.WriteLine($"[host] on top: {ActivityStack.Top?.GetType().Name ?? "nothing"}");
            WatchDialogs();
            ActivityStack.Launch(ActivityStack.FindMainLauncher());

            Looper.Loop();
        }

        private static readonly HashSet<Dialog> seen = new HashSet<Dialog>();

        private static void WatchDialogs()
        {
            foreach (var dialog in Dialog.Showing.Where(d => seen.Add(d)).OfType<AlertDialog>())
                Console.WriteLine($"[host] dialog: {dialog.Title} | {dialog.Message}");
            new Handler(Looper.MainLooper).PostDelayed(WatchDialogs, 200);
        }
    }
}
