/*
 * Event arguments carrying, in the public model field, the highlight that an annotation event
 * concerns.
 */
using System;
using CyriLia.Framework.Model;

namespace IXVELIOMenuStandard.SharedUtilities
{
    public class AnnotationEventArgs : EventArgs
    {
        public IHighlightBaseModel model;

        public AnnotationEventArgs(IHighlightBaseModel model)
        {
            this.model = model;
        }
    }
}
