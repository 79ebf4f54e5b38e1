/*
 * Plain data holder for one PDF word on Android: its text, bounding rectangle, and start and end
 * positions.
 */
namespace ZenvaLix.Android {
    using CyriLia.Framework.Components.Pdf;
    using CyriLia.Framework.Components.Primitive;

    public class AndroidPdfWord : ICorePdfWord {
        public int EndPosition { get; set; }
        public int InitPosition { get; set; }
        public ICoreRect Rect { get; set; }
        public string Text { get; set; }
    }
}
