/*
 * Lists the kinds of tap event; Unknown comes first, so it has the value 0.
 */
namespace CyriLia.Framework.Manager.RichPacks
{
    public enum TapEventType
    {
        Unknown, Close, CloseAll, Event, Dynamic, Video, Audio, Link, Share, ShareFacebook, ShareTwitter, ShareEmail, NextState, PreviousState, ChangeState,
        /// <summary>
        /// The numbering runs on without gaps, so Id is 15. Inserting a member earlier in the list
        /// shifts every later value.
        /// </summary>
        Id, Next, Previous, SAudio, SCloseAll, SCloseCurrent, SContentMessage, SContext, SEvent, SFileHotspot, SHotSpot, SLink, SNumberQuiz, SPageChange, SPageDynamic, STextQuiz, SVideo
    }
}
