/*
 * Carries the rich annotation for an event in a public field; it does not derive from EventArgs.
 */
using CyriLia.Framework.Model;

namespace IXVELIOMenuStandard.SharedUtilities
{
    public class RichAnnotationEventArgs
    {
        public IRichAnnotationModel model;

        public RichAnnotationEventArgs(IRichAnnotationModel model)
        {
            this.model = model;
        }
    }
}
