/*
 * Adapts a Radaee page annotation, stored with its page, to the framework's ICorePdfAnnotation so
 * shared code can delete it. Remove hides the annotation and then detaches it from its page.
 */
using Android.Content;
using Com.Radaee.Pdf;
using Com.Radaee.Util;
using Com.Radaee.View;
using Java.Lang;
using Java.Util;
using CyriLia.Framework;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Components.Primitive;

namespace ZenvaLix.Android {

    public class AndroidPdfAnnotationWrapper : ICorePdfAnnotation {
        private Com.Radaee.Pdf.Page.Annotation annotation;
        private Com.Radaee.Pdf.Page page;

        public AndroidPdfAnnotationWrapper(Com.Radaee.Pdf.Page.Annotation annotation, Com.Radaee.Pdf.Page page) {
            this.annotation = annotation;
            this.page = page;
        }

        public bool Remove()
        {
            if (this.annotation == null)
                return false;

            // The index is read before removal. A captured -1 makes Remove return false even
            // though hiding and removal still ran. A null annotation returns false without
            // touching the library.
            var prevIndex = annotation.IndexInPage;
            this.annotation.Hide = true;
            this.annotation.RemoveFromPage();
            return !(prevIndex == -1);
        }
    }
}
