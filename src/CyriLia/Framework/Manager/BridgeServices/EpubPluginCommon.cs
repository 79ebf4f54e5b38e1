/*
 * Handles reader commands from a web page over a Cordova-style bridge and answers each on the
 * command's callback id. Commands that change reader settings load the settings from the epub
 * service, change one field and save it only when that field changed. Chapter and highlight
 * queries read the edition from the reader viewer registered in the global instances and return it
 * as JSON. Some handlers answer the page before they act: closing the reader and asking to delete
 * an edition both reply OK before any message is sent.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IEpubPluginCommon))]
    public class EpubPluginCommon : BaseCordovaPlugin, IEpubPluginCommon
    {
        /// <summary>
        /// JSON property name that wraps the highlight list sent by Highlights, giving
        /// {"highlights": [...]}.
        /// </summary>
        const string KeyHighlight = "highlights";
        private readonly IDeviceInfo deviceInfo;
        private readonly IEpubService epubService;
        private readonly IHighlightEpubService highlightEpubService;

        /// <summary>
        /// All three services are injected once and kept for the plugin's lifetime; only OpenUrl
        /// uses the device info.
        /// </summary>
        public EpubPluginCommon(IDeviceInfo deviceInfo, IEpubService epubService, IHighlightEpubService highlightEpubService) {
            this.deviceInfo = deviceInfo;
            this.epubService = epubService;
            this.highlightEpubService = highlightEpubService;
        }

        public void Initialize()
        {

        }

        #region COMMON
        public void BackToShelf(ICDVCommand command) {
            // The page is told OK first, then a user-interaction close message is sent, followed
            // by a general close-reader message.
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CloseReader).Send();
            IxvelioMessageInteraction.Create(IXVELIOMessageType.CloseReader).Send();
        }


        /// <summary>
        /// The edition is captured before the dialog opens. Removal is requested only on the
        /// positive button, and the page has already been told OK regardless of the
        /// choice.
        /// </summary>
        public void DeleteEdition(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            // If no reader viewer is registered, edition is null and that null is what a confirmed
            // removal message carries.
            var readerViewer = Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>();
            var edition = readerViewer?.Edition;
            ICoreAlertView alertDialog = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alertDialog.Title = UiMessages.RemoveEditionTitle;
            alertDialog.Message = UiMessages.RemoveEditionMessage;
            alertDialog.NegativeLabel = UiMessages.RemoveEditionMessageButtonCancel;
            alertDialog.PositiveLabel = UiMessages.RemoveEditionMessageButtonConfirm;
            alertDialog.Show((_, button) => {
                if (button == AlertButtonResult.Positive) {
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.RemoveEdition, edition).Send();
                }
            });
        }
        #endregion

        #region LESSON_READER_INTERACTION

        /// <summary>
        /// Maps "preto" to Black and "sepia" to Sepia; any other value gives White. Settings are
        /// saved only when the value actually changes.
        /// </summary>
        public async void ChangeColorStyle(ICDVCommand command)
        {
            // A command with no callback id or no arguments gets ERROR, and settings are not
            // loaded.
            if(string.IsNullOrEmpty(command.CallbackIdentifier) || command.Arguments.Count <= 0) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            string colorStyle = command.Arguments[0];
            IEpubSettingsModel setting = await epubService.Settings();
            EpubColorStyle newValue = EpubColorStyle.White;
            if ("preto".Equals(colorStyle)) {
                newValue = EpubColorStyle.Black;
            } else if ("sepia".Equals(colorStyle)) {
                newValue = EpubColorStyle.Sepia;
            }
            // Comparing before assigning skips the save when the page re-selects the current
            // style; for example "sepia" while already Sepia only answers OK.
            if (setting.ColorStyle != newValue) {
                setting.ColorStyle = newValue;
                await epubService.UpdateSettings(setting);
            }
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public async void ChangeFontStyle(ICDVCommand command) {
            if (string.IsNullOrEmpty(command.CallbackIdentifier) || command.Arguments.Count <= 0) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            // The name is lowercased before it is compared and stored, so "Serif" and "serif"
            // count as the same font and the stored value is always lowercase. The comparison with
            // the stored value is case-sensitive.
            string fontStyle = command.Arguments[0].ToLower();
            IEpubSettingsModel setting = await this.epubService.Settings();
            if (!fontStyle.Equals(setting.FontFamily)) {
                setting.FontFamily = fontStyle;
                await epubService.UpdateSettings(setting);
            }
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public async void DecreaseFontSize(ICDVCommand command) {
            IEpubSettingsModel setting = await this.epubService.Settings();
            // The level is read again after the change and compared with this saved value, so
            // UpdateSettings runs only when the FontLevel property really moved.
            int lastValue = setting.FontLevel;
            setting.FontLevel -= 1;
            if (lastValue != setting.FontLevel) {
                await epubService.UpdateSettings(setting);
            }
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public async void IncreaseFontSize(ICDVCommand command) {
            IEpubSettingsModel setting = await this.epubService.Settings();
            int lastValue = setting.FontLevel;
            // Same read, change and compare pattern as DecreaseFontSize, moving one step up
            // instead of down.
            setting.FontLevel += 1;
            if (lastValue != setting.FontLevel) {
                await epubService.UpdateSettings(setting);
            }
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public void ChangeReadingOrientation(ICDVCommand command) {
            if (string.IsNullOrEmpty(command.CallbackIdentifier) || command.Arguments.Count <= 0) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            string orientation = command.Arguments[0];
        }

        public void OpenUrl(ICDVCommand command)
        {
            // A command with no link is answered with JSON_EXCEPTION and no URL is opened.
            if (command.Arguments.Count == 0) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
                return;
            }

            string link = command.Arguments[0];
            deviceInfo.OpenExternalUrl(link, true);
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        /// <summary>
        /// For a non-EPUB edition, or when the chapter list is null, the method returns without
        /// answering the callback. A null edition throws inside the try and is reported as ERROR.
        /// </summary>
        public async void Summaries(ICDVCommand command)
        {
            IEditionModel edition = Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>()?.Edition;
            // The list starts empty and collects the chapters inside the try, so a service failure
            // produces ERROR instead of a partial reply.
            List<IEpubChapter> summaries = new List<IEpubChapter>();
            try
            {
                if (edition.ContentType != ContentType.Epub) {
                    return;
                }
                var list = await epubService.Chapters(edition);
                if (list == null) {
                    return;
                }
                summaries.AddRange(list);
            }
            catch (Exception) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            // The chapters go out as a JSON array; an empty chapter list is sent as "[]".
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(summaries));
        }

        public async void Highlights(ICDVCommand command)
        {
            IEditionModel edition = Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>()?.Edition;
            // The third argument asks the bridge to keep the callback open, as Send also does for
            // the success reply.
            if (edition == null) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, true);
                return;
            }
            // Send returns silently when the service gives null, so the page then receives no
            // reply.
            var highlights = await highlightEpubService.Models(edition);
            Send(highlights, KeyHighlight, command.CallbackIdentifier);
        }

        private void Send<T>(T obj, string jsonKey, string callbackId, bool keepCallback = true)
        {
            // If the object, the key or the callback id is null, nothing is sent.
            if (obj == null || jsonKey == null || callbackId == null) {
                return;
            }
            // The value is wrapped in a single-key object, so a list arrives under the given key
            // rather than as a bare array.
            Dictionary<string, T> dic = new Dictionary<string, T> { { jsonKey, obj } };
            string json = JsonConvert.SerializeObject(dic);
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, json, keepCallback);
        }

        public void GoToChapter(ICDVCommand command)
        {
        }

        public void GoToHighlight(ICDVCommand command)
        {
        }
        #endregion
    }
}
