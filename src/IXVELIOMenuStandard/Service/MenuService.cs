/*
 * Keeps the menu's static Settings and texts in step with the app configuration. The constructor
 * stores the resolved services and exposes the instance service statically for the rest of the
 * module. It then subscribes to system messages and runs a first config load, and each later
 * ConfigurationsUpdated message runs the load again. UpdateText writes a configured text into the
 * matching static UiMessages field by reflection.
 */
using System;
using System.Reflection;
using Android.Runtime;
using IXVELIOMenuStandard.SharedUtilities;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Notification;

namespace IXVELIOMenuStandard.Service
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(MenuService))]
    public partial class MenuService
    {
        /// <summary>
        /// This is static and set by each constructor call, so the latest MenuService wins. It
        /// stays null until one is built, and the static helpers in this module resolve every
        /// service through it.
        /// </summary>
        public static IInstanceService InstanceService { get; private set; }
        private IRDPSystemMessage SystemMessage { get; set; }
        private IConfigManager ConfigManager { get; set; }

        public MenuService(IInstanceService instanceService, IRDPSystemMessage systemMessage, IConfigManager configManager)
        {
            InstanceService = instanceService;
            SystemMessage = systemMessage;
            ConfigManager = configManager;
            // The listener is attached before the first config load, so a ConfigurationsUpdated message
            // arriving during construction starts another load.
            SetupListener();
            UpdateConfig();
        }

        void SetupListener()
        {
            SystemMessage.NewMessage += (obj) =>
            {   
                NewSystemMessage(obj);
            };
            // The handler is attached before Subscribe, so messages delivered once subscribed
            // reach NewSystemMessage.
            SystemMessage.Subscribe();
        }

        void NewSystemMessage(object obj)
        {
            // Event arguments that are not an IRDPSystemMessage are ignored.
            if (!(obj is IRDPSystemMessage systemMessage))
            {
                return;
            }
            
            // Monitora as mudanças de configuração realizadas durante a execução do APP
            if (systemMessage.Type != SystemMessageType.ConfigurationsUpdated)
            {
                return;
            }

            UpdateConfig();
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it and exceptions are not returned
        /// to it. Each setting is written as soon as its value arrives, so readers may briefly see
        /// a mix of old and new values.
        /// </summary>
        private async void UpdateConfig()
        {
            //Color
            string color = await ConfigManager.GetValue<string>(ConfigType.PageScrollIndicatorForegroundColorHex);
            // An empty or missing colour falls back to this value, not to the default in Settings.
            if (string.IsNullOrEmpty(color))
                color = "#4285f4";

            SharedUtilities.Settings.PrimaryColorHex = color;

            //Rich Annotation
            SharedUtilities.Settings.RichAnnotationEnabled = await ConfigManager.GetValue<bool>(ConfigType.EnableRichAnnotations);

            //Epub Highlight
            SharedUtilities.Settings.EpubHighLightEnabled = await ConfigManager.GetValue<bool>(ConfigType.EpubAnnotationsEnable);

            //Favorites IXVELIO
            SharedUtilities.Settings.FavoritesOnIxvelioContentEnabled = await ConfigManager.GetValue<bool>(ConfigType.EnableFavoritesOnIxvelioContent);

            //Pdf Highlight
            SharedUtilities.Settings.PdfHighLightEnabled = await ConfigManager.GetValue<bool>(ConfigType.PdfAnnotationsEnable);

            //Pdf Note
            SharedUtilities.Settings.PdfNoteEnabled = await ConfigManager.GetValue<bool>(ConfigType.PdfNoteAnnotationsEnable);

            //Search
            SharedUtilities.Settings.SearchOnIxvelioContentEnabled = await ConfigManager.GetValue<bool>(ConfigType.EnableSearchOnIxvelioContent);

            //Ixvelio Summary
            SharedUtilities.Settings.SummaryOnIxvelioContentEnabled = await ConfigManager.GetValue<bool>(ConfigType.EnableSummaryOnIxvelioContent);

            //Epub Summary
            SharedUtilities.Settings.SummaryOnEpubContentEnabled = true;

            //Language
            string language = await ConfigManager.GetValue<string>(ConfigType.Language);
            // Texts are loaded last, after all the settings above have been written.
            LoadTexts(language);
        }

        /// <summary>
        /// Sets every public static field of UiMessages whose name equals the given name, ignoring
        /// case; a name with no matching field changes nothing.
        /// </summary>
        void UpdateText(string name, string value)
        {
            var uiMessagesType = typeof(UiMessages);
            FieldInfo[] fields = uiMessagesType.GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var field in fields)
            {
                // Names are compared lower-cased, so "FavoriteTitle" matches a field named
                // favoritetitle; a null name throws here.
                if (name.ToLower() == field.Name.ToLower())
                {
                    // For a static field, reflection ignores the target argument. The value is
                    // written to every field that matches.
                    field.SetValue(uiMessagesType, value);
                }
            }
        }
    }
}
