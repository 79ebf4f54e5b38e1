using System;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The reader menu (issue 16): its texts per language, its lists, search and delete.
    /// </summary>
    [Collection("app")]
    public class MenuTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// The configured language picks the menu's texts (a regional language falls back to its base
        /// language); an unknown language leaves them as they are.
        /// </summary>
        [Fact]
        public async Task MenuTextsFollowTheConfiguredLanguage()
        {
            var config = Mvx.IoCProvider.Resolve<IConfigManager>();
            Assert.True(AppHost.WaitFor(() => config.GetValue<string>(ConfigType.Language).Result == "pt", TimeSpan.FromSeconds(20)));
            try
            {
                await Language(config, "en-US");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle == "Contents", TimeSpan.FromSeconds(10)));
                Assert.Equal("Do you really want to remove this note?", UiMessages.DeleteNoteAlertMessage);

                await Language(config, "xx");
                await Task.Delay(500);
                Assert.Equal("Contents", UiMessages.MenuItemSummaryTitle);

                await Language(config, "es");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle != "Contents", TimeSpan.FromSeconds(10)));
                Assert.NotEqual("Sumário", UiMessages.MenuItemSummaryTitle);
            }
            finally
            {
                await Language(config, "pt");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle == "Sumário", TimeSpan.FromSeconds(10)));
            }
        }

        private static async Task Language(IConfigManager config, string language)
        {
            await config.SaveConfig(ConfigType.Language, language);
            IxvelioSystemMessage.Send(SystemMessageType.ConfigurationsUpdated);
        }
    }
}
