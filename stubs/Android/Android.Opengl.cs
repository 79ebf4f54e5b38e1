// Stand-in for the Android host's Android.Opengl and Javax.Microedition.Khronos: an EGL and GL ES 1.0 with no GPU behind them —
// displays, configs, pbuffer surfaces and contexts are plain tokens, and GL_MAX_TEXTURE_SIZE answers 4096.
using System;
using Android.Runtime;

namespace Android.Opengl
{
    public static class GLES10
    {
        public const int GlMaxTextureSize = 3379;

        public static void GlGetIntegerv(int pname, int[] @params, int offset)
        {
            // Any other pname leaves @params untouched here, while GL ES writes the driver's value
            // for each name it knows.
            if (pname == GlMaxTextureSize) @params[offset] = 4096;
        }
    }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLDisplay : Java.Lang.Object { }
    public class EGLConfig : Java.Lang.Object { }
    public class EGLSurface : Java.Lang.Object { }

    public abstract class EGLContext : Java.Lang.Object
    {
        /// <summary>The EGL entry point; cast it to IEGL10.</summary>
        public static IEGL EGL { get; } = new Egl10();

        private sealed class Context : EGLContext { }

        private sealed class Egl10 : Java.Lang.Object, IEGL10
        {
            public EGLDisplay EglGetDisplay(Java.Lang.Object displayId) => new EGLDisplay();
            /// <summary>
            /// This stub always reports version 1.4, where EGL reports the version of the display's
            /// implementation.
            /// </summary>
            public bool EglInitialize(EGLDisplay display, int[] majorMinor) { majorMinor[0] = 1; majorMinor[1] = 4; return true; }
            public bool EglChooseConfig(EGLDisplay display, int[] attribList, EGLConfig[] configs, int configSize, int[] numConfig)
            {
                // attribList is ignored and every slot up to configSize gets a new config; with
                // configs null, numConfig gets 0, unlike EGL, which then counts the matching
                // configs.
                var n = Math.Min(configSize, configs?.Length ?? 0);
                for (var i = 0; i < n; i++) configs[i] = new EGLConfig();
                numConfig[0] = n;
                return true;
            }
            public EGLSurface EglCreatePbufferSurface(EGLDisplay display, EGLConfig config, int[] attribList) => new EGLSurface();
            public EGLContext EglCreateContext(EGLDisplay display, EGLConfig config, EGLContext shareContext, int[] attribList) => new Context();
            public bool EglMakeCurrent(EGLDisplay display, EGLSurface draw, EGLSurface read, EGLContext context) => true;
            public bool EglDestroySurface(EGLDisplay display, EGLSurface surface) => true;
            public bool EglDestroyContext(EGLDisplay display, EGLContext context) => true;
            public bool EglTerminate(EGLDisplay display) => true;
        }
    }

    public interface IEGL : IJavaObject { }

    public interface IEGL10 : IEGL
    {
        EGLDisplay EglGetDisplay(Java.Lang.Object displayId);
        bool EglInitialize(EGLDisplay display, int[] majorMinor);
        bool EglChooseConfig(EGLDisplay display, int[] attribList, EGLConfig[] configs, int configSize, int[] numConfig);
        EGLSurface EglCreatePbufferSurface(EGLDisplay display, EGLConfig config, int[] attribList);
        EGLContext EglCreateContext(EGLDisplay display, EGLConfig config, EGLContext shareContext, int[] attribList);
        bool EglMakeCurrent(EGLDisplay display, EGLSurface draw, EGLSurface read, EGLContext context);
        bool EglDestroySurface(EGLDisplay display, EGLSurface surface);
        bool EglDestroyContext(EGLDisplay display, EGLContext context);
        bool EglTerminate(EGLDisplay display);
    }

    public static class EGL10
    {
        public const int EglColorBufferType = 12351;
        public const int EglRgbBuffer = 12430;
        public const int EglLevel = 12329;
        public const int EglSurfaceType = 12339;
        public const int EglPbufferBit = 1;
        public const int EglNone = 12344;
        public const int EglWidth = 12375;
        public const int EglHeight = 12374;
        public static Java.Lang.Object EglDefaultDisplay => null;
        public static EGLContext EglNoContext => null;
        public static EGLSurface EglNoSurface => null;
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL : IJavaObject { }
}
