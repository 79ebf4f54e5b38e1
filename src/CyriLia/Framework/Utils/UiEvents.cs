/*
 * Posts actions to a Handler created on first use. new Handler() binds to the calling thread's
 * Looper, so the first caller's thread decides where all later actions run.
 */
using Android.OS;
using System;

namespace CyriLia.Framework.Utils
{
    public class UiEvents
    {
        private static Handler handler;

        public static void RunAction(Action action)
        {
            if (handler == null)
            {
                handler = new Handler();
            }

            handler.Post(action);
        }
    }
}
