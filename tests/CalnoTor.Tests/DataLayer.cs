using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The data layer as App.LoadInstance registers it, over a device whose folders are a temporary
    /// directory (the device info comes with the start issue).
    /// </summary>
    public class DataLayerFixture
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "calnotor-tests-" + Guid.NewGuid().ToString("N"));

        public DataLayerFixture()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.RegisterSingleton<IDeviceInfo>(TestDevice.Create(Root));
            Mvx.IoCProvider.RegisterSingleton(typeof(IRDPFileSystem), new SecureFileSystem());
            Mvx.IoCProvider.RegisterType(typeof(IRDPSystemMessage), typeof(IxvelioSystemMessage));
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRepository, Repository>();
            // Sign-in comes with its own issue; the content keys here need no user.
            Mvx.IoCProvider.RegisterSingleton<ICryptoService>(new CryptoService(Mvx.IoCProvider.Resolve<IDeviceInfo>(), null, Mvx.IoCProvider.Resolve<IRDPFileSystem>()));
            Mvx.IoCProvider.RegisterType(typeof(IConfigManager), typeof(ConfigManager));
        }
    }

    /// <summary>
    /// A device that answers its folders and identifier, and default values for the rest.
    /// </summary>
    public class TestDevice : DispatchProxy
    {
        private string root;

        public static IDeviceInfo Create(string root)
        {
            var device = Create<IDeviceInfo, TestDevice>();
            ((TestDevice)(object)device).root = root;
            return device;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "get_Udid": return "test-device";
                case "get_SystemDir": return Path.Combine(root, "system");
                case "get_CacheDir": return Path.Combine(root, "cache");
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    [CollectionDefinition("data")]
    public class DataCollection : ICollectionFixture<DataLayerFixture> { }

    [Collection("data")]
    public class DataLayerTests
    {
        private readonly DataLayerFixture fixture;

        public DataLayerTests(DataLayerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public async Task RepositorySavesModelWithChildrenAndReadsItBackWhole()
        {
            var service = new UrlServiceModel { ServiceType = ServiceType.GetList, HttpMethod = DownloadMethod.GET };
            service.Url("http://127.0.0.1:5080/services/:ServerPath");
            await service.AddParameter(new UrlParameterModel { Key = "device", Type = ParameterType.Header, Value = ":Udid" });
            await service.AddParameter(new UrlParameterModel { Key = "lang", Type = ParameterType.GetOrPost, Value = "pt" });
            Assert.True(await service.Insert(true));

            var repository = Mvx.IoCProvider.Resolve<IRepository>();
            var stored = await repository.GetWithChildren<UrlServiceModel>(service.Id);

            Assert.Equal("http://127.0.0.1:5080/services/:ServerPath", stored.InternalUrl);
            Assert.Equal(ServiceType.GetList, stored.ServiceType);
            var parameters = (await stored.Parameters()).OrderBy(p => p.Key).ToList();
            Assert.Equal(new[] { "device", "lang" }, parameters.Select(p => p.Key));
            Assert.Equal(ParameterType.Header, parameters[0].Type);
            Assert.All(parameters, p => Assert.Equal(service.Id, ((UrlParameterModel)p).ServiceId));
            Assert.True(File.Exists(Path.Combine(fixture.Root, "system", "ixvelioDatabase_v2.sqlite")));
        }

        [Fact]
        public async Task SecureFileReadsBackEqualWithItsHeaderData()
        {
            var fileSystem = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
            var crypto = (CryptoService)Mvx.IoCProvider.Resolve<ICryptoService>();
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("page content ", 500)));
            await fileSystem.Directory.Create(fixture.Root);

            var path = await crypto.Write(new MemoryStream(content), Path.Combine(fixture.Root, "page.html"));
            Assert.NotEqual(content, File.ReadAllBytes(path).Skip(20).Take(content.Length).ToArray());
            using (var read = await fileSystem.File.OpenRead(path))
            using (var copy = new MemoryStream())
            {
                read.CopyTo(copy);
                Assert.Equal(content, copy.ToArray());
            }

            var header = new SecureFileHeader();
            header.CreateHeader(fileSize: content.Length, keyIndex: 3, customData: new byte[] { 7, 8, 9 });
            var parsed = new SecureFileHeader(new MemoryStream(((MemoryStream)header.HeaderStream).ToArray()));
            Assert.True(parsed.IsValid);
            Assert.Equal(new byte[] { 7, 8, 9 }, parsed.CustomData);
            Assert.Equal(3, parsed.KeyIndex);
        }

        [Fact]
        public async Task ConfigStoreKeepsTypedValueAcrossInstances()
        {
            await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.Schedule, "240");
            await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.ValidateSSL, "True");

            var other = Mvx.IoCProvider.Resolve<IConfigManager>();
            Assert.Equal(240, await other.GetValue<int>(ConfigType.Schedule));
            Assert.True(await other.GetValue<bool>(ConfigType.ValidateSSL));
        }
    }
}
