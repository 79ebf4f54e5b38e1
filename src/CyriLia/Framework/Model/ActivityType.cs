/*
 * Lists activity kinds; the numbering has a gap.
 */
namespace CyriLia.Framework.Model
{
    public enum ActivityType
    {
        Undefined, Video, IxvelioContent, Question, Forum, Link,
        /// <summary>
        /// Search is set to 9, so Note is 10, HtmlContent is 11 and Website is 15; the values 6 to
        /// 8 are not used.
        /// </summary>
        Search = 9, Note, HtmlContent,
        AppCorrect, Collection, Rich, Website
    }
}
