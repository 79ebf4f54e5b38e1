/*
 * Creates the sync wrappers and their setups once, either on Initialize or when the server config
 * changes. CreateInstances reads the server type and API domain from the config manager. It then
 * resolves each model/wrapper pair through the task service and passes it, with the config
 * manager, to a matching setup class. The server type picks library or API wrappers for
 * annotations and favorites, and the rich annotation version check picks that wrapper. The static
 * instance service is shared with Util's failure reporting.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Utilities.Enum;
using IxriTia.Wrapper;
using IxriTia.Setup;
using CyriLia.Framework.Model;

namespace IxriTia
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(DataSync))]
    public partial class DataSync : IIxvelioSingletonModule
    {
        #region Properties

        /// <summary>
        /// Static and overwritten by each constructed DataSync; Util reads it, so its failure paths
        /// need one constructed first.
        /// </summary>
        public static IInstanceService InstanceService { get; set; }
        ITaskService TaskService { get; set; }
        IConfigManager ConfigManager { get; set; }
        /// <summary>
        /// Set before the first await of setup, so a call arriving while setup runs returns early
        /// instead of building a second set.
        /// </summary>
        bool Initialized { get; set; }

        #endregion

        #region Constructor

        public DataSync(IInstanceService instanceService, ITaskService taskService, IConfigManager configManager)
        {
            DataSync.InstanceService = instanceService;
            this.ConfigManager = configManager;
            this.TaskService = taskService;
            this.ConfigManager.ConfigUpdated += ConfigManager_ConfigUpdated;
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Keeps the API domain setting and ignores every other config change except the server config.
        /// </summary>
        void ConfigManager_ConfigUpdated(IConfigManager manager, IConfigModel model)
        {
            if (model.ConfigType == ConfigType.IXVELIOLibraryDomain) { ApiDomain = model.Value; }
            if (model.ConfigType != ConfigType.ServerConfig) { return; }

            // Not awaited: the handler returns before setup finishes and the task is discarded.
            this.CreateInstances();
        }

        public Task Initialize()
        {
            return this.CreateInstances();
        }

        #endregion

        #region Private Methods

        async Task CreateInstances()
        {
            var server = await this.ConfigManager.GetValue<ServerType>(ConfigType.ServerType, true);
            // Read on every call, before the guard, so the domain refreshes even when setup is
            // skipped.
            ApiDomain = await this.ConfigManager.GetValue<string>(ConfigType.IXVELIOLibraryDomain, false);
            var t = this.TaskService;
            // A test server leaves Initialized false, so a later server config change can still
            // run setup.
            if (server == ServerType.TestServer || this.Initialized) { return; }
            this.Initialized = true;

            //Setup configuration order matters.  Don't reorder or IXVELIO might break.
            var richAnnotationCheck = await this.RichAnnotationVersion();

            switch (server)
            {
                case ServerType.Production:
                    LibraryAnnotationsSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IAnnotationModel, LibraryAnnotationsWrapper>());
                    LibraryFavoritePageSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IFavoritePageModel, LibraryFavoritesPageWrapper>());
                    break;

                default:
                    ApiFavoritePageSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IFavoritePageModel, ApiFavoritesPageWrapper>());
                    break;

            }

            // Highlight wrappers are the API ones for every server type.
            ApiHighlightsPdfSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IHighlightPdfModel, ApiHighlightsPdfWrapper>());
            ApiHighlightsEpubSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IHighlightEpubModel, ApiHighlightsEpubWrapper>());

            // Only a result of exactly 1 chooses the library wrapper; any other value falls back
            // to the API wrapper.
            if (richAnnotationCheck == 1)
            {
                LibraryRichAnnotationSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IRichAnnotationModel, LibraryRichAnnotationsWrapper>());
            }
            else
            {
                ApiRichAnnotationSetup.Setup(this.ConfigManager, await t.ResolveSyncInstance<IRichAnnotationModel, ApiRichAnnotationWrapper>());
            }
        }

        #endregion

    }
}
