/*
 * Exercises the framework's storage through services taken from the MvvmCross container of the
 * running app. A URL service model with two parameters is saved and read back with its children;
 * the test then checks merging, record equality, and that a failed transaction keeps nothing.
 * Next, a page is written through the crypto service and read back as plain bytes, and a secure
 * file header is round-tripped. Last, config values saved as strings are read back typed through a
 * second ConfigManager.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using MvvmCross;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The framework's data layer, as the running app has it.
    /// </summary>
    [Collection("app")]
    public class DataLayerTests
    {
        /// <summary>
        /// Reading Instance starts the app if no test has yet; every container lookup below relies
        /// on that.
        /// </summary>
        private readonly AppHost app = AppHost.Instance;

        [Fact]
        public async Task RepositorySavesModelWithChildrenAndReadsItBackWhole()
        {
            var service = new UrlServiceModel { ServiceType = ServiceType.PingUri, HttpMethod = DownloadMethod.GET };
            // The ":ServerPath" placeholder is stored as written; the read-back checks InternalUrl
            // against this same text.
            service.Url("http://127.0.0.1:5080/ping/:ServerPath");
            await service.AddParameter(new UrlParameterModel { Key = "device", Type = ParameterType.Header, Value = ":Udid" });
            await service.AddParameter(new UrlParameterModel { Key = "lang", Type = ParameterType.GetOrPost, Value = "pt" });
            // Insert(true) must report success. The read below expects both parameters to have
            // been stored with the service's Id as their ServiceId.
            Assert.True(await service.Insert(true));

            var stored = await Mvx.IoCProvider.Resolve<IRepository>().GetWithChildren<UrlServiceModel>(service.Id);

            Assert.Equal("http://127.0.0.1:5080/ping/:ServerPath", stored.InternalUrl);
            Assert.Equal(ServiceType.PingUri, stored.ServiceType);
            // Sorted by key because the order in which children come back is not part of what is
            // checked.
            var parameters = stored.InternalParameters.OrderBy(p => p.Key).ToList();
            Assert.Equal(new[] { "device", "lang" }, parameters.Select(p => p.Key));
            Assert.Equal(ParameterType.Header, parameters[0].Type);
            Assert.All(parameters, p => Assert.Equal(service.Id, p.ServiceId));

            // A model without the list takes the merged one's items.
            var merged = new UrlServiceModel();
            await merged.MergeModel(stored);
            Assert.Equal(new[] { "device", "lang" }, merged.InternalParameters.Select(p => p.Key).OrderBy(k => k));
            // Two models not yet signed are not the same record.
            Assert.NotEqual<object>(new UrlServiceModel(), merged);

            // A transaction whose work fails midway keeps none of it.
            var repository = Mvx.IoCProvider.Resolve<IRepository>();
            var partial = new UrlServiceModel { ServiceType = ServiceType.PingUri, HttpMethod = DownloadMethod.GET };
            // The exception thrown inside the work is not expected to reach the test; the test
            // goes on to check that the insert made before it was not kept.
            await repository.InTransaction(t =>
            {
                repository.Insert(partial, t);
                throw new InvalidOperationException("stopped midway");
            });
            Assert.Null(await repository.Get<UrlServiceModel>(partial.Id));
            // The database lands under DataRoot only because AppHost pointed XDG_DATA_HOME there
            // before the app started.
            Assert.True(File.Exists(Path.Combine(app.DataRoot, "CalnoTor", "files", "ixvelioDatabase_v2.sqlite")));
        }

        [Fact]
        public async Task SecureFileReadsBackEqualWithItsHeaderData()
        {
            var fileSystem = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
            var crypto = (CryptoService)Mvx.IoCProvider.Resolve<ICryptoService>();
            // 500 repeats of a 13-character string give 6,500 bytes, enough to span many buffers.
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("page content ", 500)));

            var path = await crypto.Write(new MemoryStream(content), Path.Combine(app.DataRoot, "page.html"));
            // Compares the bytes stored after the first 20 with the plain content; they must
            // differ, so the body is not stored as plain text.
            Assert.NotEqual(content, File.ReadAllBytes(path).Skip(20).Take(content.Length).ToArray());
            // Opened through the framework's file system, the same file must give back exactly the
            // original 6,500 bytes.
            using (var read = await fileSystem.File.OpenRead(path))
            using (var copy = new MemoryStream())
            {
                read.CopyTo(copy);
                Assert.Equal(content, copy.ToArray());
            }

            var header = new SecureFileHeader();
            header.CreateHeader(fileSize: content.Length, keyIndex: 3, customData: new byte[] { 7, 8, 9 });
            // A header rebuilt from just the bytes of HeaderStream must be valid and give back the
            // same custom data and key index.
            var parsed = new SecureFileHeader(new MemoryStream(((MemoryStream)header.HeaderStream).ToArray()));
            Assert.True(parsed.IsValid);
            Assert.Equal(new byte[] { 7, 8, 9 }, parsed.CustomData);
            Assert.Equal(3, parsed.KeyIndex);
        }

        [Fact]
        public async Task ConfigStoreKeepsTypedValueAcrossInstances()
        {
            // Values go in as strings: "7" must come back as the int 7, and "True" as the bool
            // true.
            await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.MaxDownloadFail, "7");
            await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.ValidateSSL, "True");

            // A fresh ConfigManager over the same repository, so the values checked must come from
            // storage, not from the first manager's memory.
            var other = new ConfigManager(Mvx.IoCProvider.Resolve<IRepository>());
            Assert.Equal(7, await other.GetValue<int>(ConfigType.MaxDownloadFail));
            Assert.True(await other.GetValue<bool>(ConfigType.ValidateSSL));
        }
    }
}
