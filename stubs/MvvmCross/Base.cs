// Replacement for MvvmCross (not served here): MvvmCross.Base's disposal helper, which the PDF service calls on the
// platform images it drops.
using System;

namespace MvvmCross.Base
{
    public static class MvxDisposableExtensions
    {
        /// <summary>Disposes the object when it is disposable; anything else is left alone.</summary>
        public static void DisposeIfDisposable(this object thing)
        {
            (thing as IDisposable)?.Dispose();
        }
    }
}
